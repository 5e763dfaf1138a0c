/*
 * Moves a category under a new parent, or to the root when no parent id is given, then rewrites
 * the stored full path of the category and every descendant. Existence, system-flag, self, cycle
 * and type checks all finish before the category is touched. One SaveChangesAsync then commits the
 * move and all path updates together.
 */
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;
using RenlaRa.Application.Common;
using MediatR;
using RenlaRa.Domain.Common;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Common.Exceptions;

namespace RenlaRa.Application.Categories.Commands.MoveCategory;

public record MoveCategoryCommand(Guid Id, Guid? NewParentId) : ICommand<Unit>;

public class MoveCategoryCommandHandler : IRequestHandler<MoveCategoryCommand, Unit>
{
    private readonly ICategoryRepository _categoryRepository;
    private readonly IUnitOfWork _unitOfWork;

    public MoveCategoryCommandHandler(
        ICategoryRepository categoryRepository,
        IUnitOfWork unitOfWork)
    {
        _categoryRepository = categoryRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task<Unit> Handle(MoveCategoryCommand command, CancellationToken cancellationToken)
    {
        var categoryId = new CategoryId(command.Id);
        var category = await _categoryRepository.GetByIdAsync(categoryId, cancellationToken);
        if (category == null)
        {
            throw new NotFoundException("Category", command.Id);
        }

        if (category.IsSystem)
        {
            throw new ConflictException("Cannot move a system category.");
        }

        // Validate the move target
        CategoryId? newParentId = null;
        // Both values stay null for a move to the root, so ComputeFullPath then receives a null
        // parent path.
        string? newParentPath = null;

        if (command.NewParentId.HasValue)
        {
            newParentId = new CategoryId(command.NewParentId.Value);

            // Cannot move to self
            if (newParentId == categoryId)
            {
                throw new ConflictException("A category cannot be moved to itself.");
            }

            var newParent = await _categoryRepository.GetByIdAsync(newParentId, cancellationToken);
            if (newParent == null)
            {
                throw new NotFoundException("Category", command.NewParentId.Value);
            }

            // Cannot move to a descendant
            var descendants = await _categoryRepository.GetDescendantsAsync(categoryId, cancellationToken);
            // Blocks cycles, since putting a category under its own descendant would make each an
            // ancestor of the other.
            if (descendants.Any(d => d.Id == newParentId))
            {
                throw new ConflictException("Cannot move a category to one of its descendants.");
            }

            // Type constraint: only move to parent with same type
            if (category.Type != newParent.Type)
            {
                throw new ConflictException(
                    $"Cannot move category of type '{category.Type}' under parent of type '{newParent.Type}'.");
            }

            // Taken only after every check passes, this is the prefix handed to the moved
            // category's ComputeFullPath.
            newParentPath = newParent.GetFullPath();
        }

        category.Move(newParentId);
        category.ComputeFullPath(newParentPath);

        // Update all descendant paths
        var allDescendants = await _categoryRepository.GetDescendantsAsync(categoryId, cancellationToken);
        // The descendants are fetched again after the move. They still hold their old paths, which
        // the depth sort in UpdateDescendantPaths reads.
        UpdateDescendantPaths(category, allDescendants);

        await _unitOfWork.SaveChangesAsync(cancellationToken);

        return Unit.Value;
    }

    /// <summary>
    /// Builds new paths top-down. The map starts with the moved category's new path, and each
    /// descendant takes its parent's mapped path. Example: "Food:Dining" (one ':') is recomputed
    /// before "Food:Dining:Lunch" (two), so Lunch finds Dining's new path already stored.
    /// </summary>
    private static void UpdateDescendantPaths(Category movedCategory, IEnumerable<Category> descendants)
    {
        // Build a map of categoryId -> fullPath for quick lookup
        var pathMap = new Dictionary<CategoryId, string>();
        pathMap[movedCategory.Id] = movedCategory.GetFullPath();

        // Sort descendants by depth (fewer separators = higher in tree) to process in order
        foreach (var descendant in descendants.OrderBy(d => d.GetFullPath().Count(c => c == ':')).ToList())
        {
            // A descendant whose parent is missing from the map is skipped and keeps its old path.
            // The sort order itself is settled from the old paths before any path is rewritten.
            if (descendant.ParentId != null && pathMap.TryGetValue(descendant.ParentId, out var parentPath))
            {
                descendant.ComputeFullPath(parentPath);
                pathMap[descendant.Id] = descendant.GetFullPath();
            }
        }
    }
}
