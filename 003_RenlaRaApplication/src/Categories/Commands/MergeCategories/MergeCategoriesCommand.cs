/*
 * Merges one category into another of the same type. After the pair passes every check, it
 * recategorizes the source's transactions to the target and moves the source's direct children
 * under the target. It then recomputes the paths of each moved child's subtree, deletes the
 * source, and commits everything with one SaveChangesAsync call. All checks run before any entity
 * is changed, so a rejected merge alters nothing.
 */
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;
using RenlaRa.Application.Common;
using MediatR;
using RenlaRa.Domain.Common;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Common.Exceptions;

namespace RenlaRa.Application.Categories.Commands.MergeCategories;

public record MergeCategoriesCommand(Guid SourceId, Guid TargetId) : ICommand<Unit>;

public class MergeCategoriesCommandHandler : IRequestHandler<MergeCategoriesCommand, Unit>
{
    private readonly ICategoryRepository _categoryRepository;
    private readonly ITransactionRepository _transactionRepository;
    private readonly IUnitOfWork _unitOfWork;

    public MergeCategoriesCommandHandler(
        ICategoryRepository categoryRepository,
        ITransactionRepository transactionRepository,
        IUnitOfWork unitOfWork)
    {
        _categoryRepository = categoryRepository;
        _transactionRepository = transactionRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task<Unit> Handle(MergeCategoriesCommand command, CancellationToken cancellationToken)
    {
        var sourceId = new CategoryId(command.SourceId);
        var targetId = new CategoryId(command.TargetId);

        // The ids are compared before any lookup, so a self-merge fails without touching the
        // repository.
        if (sourceId == targetId)
        {
            throw new ConflictException("Cannot merge a category into itself.");
        }

        var source = await _categoryRepository.GetByIdAsync(sourceId, cancellationToken);
        if (source == null)
        {
            throw new NotFoundException("Category", command.SourceId);
        }

        var target = await _categoryRepository.GetByIdAsync(targetId, cancellationToken);
        if (target == null)
        {
            throw new NotFoundException("Category", command.TargetId);
        }

        // Validate types match
        if (source.Type != target.Type)
        {
            throw new ConflictException(
                $"Cannot merge categories of different types. " +
                $"Source is '{source.Type}', target is '{target.Type}'.");
        }

        // Only the source is checked for IsSystem, so a system category can still be the target.
        if (source.IsSystem)
        {
            throw new ConflictException("Cannot merge a system category.");
        }

        var sourceDescendants = await _categoryRepository.GetDescendantsAsync(sourceId, cancellationToken);
        // Guards against cycles. Take source A with child B, and target C under B: B would move
        // under C while C still sits under B.
        if (sourceDescendants.Any(d => d.Id == targetId))
        {
            throw new ConflictException("Cannot merge a category into one of its descendants.");
        }

        // Reassign all transactions from source to target
        // Get the active transactions with the source category; its children move below
        var sourceTransactions = await _transactionRepository.GetByCategoryAsync(
            sourceId, null, null, cancellationToken: cancellationToken);

        // Each transaction is tagged CategorySource.Manual, however it was categorized before.
        foreach (var transaction in sourceTransactions)
        {
            transaction.Categorize(targetId, CategorySource.Manual);
        }

        // Move children of source to target
        var children = await _categoryRepository.GetChildrenAsync(sourceId, cancellationToken);
        // This is read once before the loop. Nothing in the loop changes the target, so every
        // child gets the same parent path.
        var targetPath = target.GetFullPath();
        foreach (var child in children)
        {
            child.Move(targetId);
            child.ComputeFullPath(targetPath);

            var childDescendants = await _categoryRepository.GetDescendantsAsync(child.Id, cancellationToken);
            UpdateDescendantPaths(child, childDescendants);
        }

        // Delete the source category
        await _categoryRepository.DeleteAsync(source, cancellationToken);

        // Transaction changes, child moves and the deletion are committed together here. Any
        // earlier exception means this call is never reached.
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        return Unit.Value;
    }

    /// <summary>
    /// Rewrites descendant paths top-down from a map that starts with the moved child's new path.
    /// Sorting by the count of ':' in the old paths puts parents first. "Food:Dining:Lunch" (two)
    /// is handled before "Food:Dining:Lunch:Work" (three), so Work finds Lunch's new path in the
    /// map. A descendant whose parent is not in the map is skipped.
    /// </summary>
    private static void UpdateDescendantPaths(Category parent, IEnumerable<Category> descendants)
    {
        var pathMap = new Dictionary<CategoryId, string>();
        pathMap[parent.Id] = parent.GetFullPath();

        foreach (var descendant in descendants.OrderBy(d => d.GetFullPath().Count(c => c == ':')).ToList())
        {
            if (descendant.ParentId != null && pathMap.TryGetValue(descendant.ParentId, out var parentPath))
            {
                descendant.ComputeFullPath(parentPath);
                pathMap[descendant.Id] = descendant.GetFullPath();
            }
        }
    }
}
