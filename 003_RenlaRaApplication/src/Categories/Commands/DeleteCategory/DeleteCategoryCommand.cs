/*
 * Deletes a category, optionally handing its transactions and child categories to a replacement.
 * Handle validates in order: the category must exist and not be a system one, a replacement is
 * required only when transactions use it, and any replacement must exist, lie outside the deleted
 * subtree and share its type. With a replacement, transactions are recategorized and direct
 * children move under it; without one, the subtree is deleted recursively and every node in it
 * must have no transactions. A single SaveChangesAsync at the end of Handle follows all the
 * changes, and any exception thrown earlier means it is never reached.
 */
using MediatR;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Common;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Categories.Commands.DeleteCategory;

public record DeleteCategoryCommand(Guid Id, Guid? ReplacementCategoryId = null) : ICommand<Unit>;

public class DeleteCategoryCommandHandler : IRequestHandler<DeleteCategoryCommand, Unit>
{
    private readonly ICategoryRepository _categoryRepository;
    private readonly ITransactionRepository _transactionRepository;
    private readonly IUnitOfWork _unitOfWork;

    public DeleteCategoryCommandHandler(
        ICategoryRepository categoryRepository,
        ITransactionRepository transactionRepository,
        IUnitOfWork unitOfWork)
    {
        _categoryRepository = categoryRepository;
        _transactionRepository = transactionRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task<Unit> Handle(DeleteCategoryCommand command, CancellationToken cancellationToken)
    {
        var categoryId = new CategoryId(command.Id);
        var category = await _categoryRepository.GetByIdAsync(categoryId, cancellationToken);

        if (category == null)
        {
            throw new NotFoundException("Category", command.Id);
        }

        if (category.IsSystem)
        {
            throw new ConflictException("Cannot delete a system category.");
        }

        // Check for dependent transactions
        bool hasTransactions = await _categoryRepository.HasTransactionsAsync(categoryId, cancellationToken);

        // Without transactions a replacement is optional; if one is given it is still validated
        // and still receives the children.
        if (hasTransactions)
        {
            if (!command.ReplacementCategoryId.HasValue)
            {
                throw new ConflictException("Cannot delete a category with transactions. Please provide a replacement category to reassign transactions.");
            }
        }

        // Handle replacement category
        CategoryId? replacementId = null;
        if (command.ReplacementCategoryId.HasValue)
        {
            replacementId = new CategoryId(command.ReplacementCategoryId.Value);
            var replacementCategory = await _categoryRepository.GetByIdAsync(replacementId, cancellationToken);

            if (replacementCategory == null)
            {
                throw new NotFoundException("Category", command.ReplacementCategoryId.Value);
            }

            // The replacement can be neither the deleted category nor one of its descendants.
            if (command.ReplacementCategoryId.Value == command.Id
                || await IsDescendantAsync(categoryId, replacementId, cancellationToken))
            {
                // For A > B > C, choosing C to replace A is refused because IsDescendantAsync
                // finds it two levels down.
                throw new ConflictException("Replacement category cannot be the deleted category or one of its descendants.");
            }

            // Types must match exactly; where the replacement sits in the tree is not checked
            // beyond the descendant test above.
            if (replacementCategory.Type != category.Type)
            {
                throw new ConflictException($"Replacement category must be of type '{category.Type}'.");
            }

            // Reassign transactions if they exist
            if (hasTransactions)
            {
                // Reassignment happens before children are moved or deleted.
                await ReassignTransactionsAsync(categoryId, replacementId, cancellationToken);
            }
        }

        // Handle child categories
        var children = await _categoryRepository.GetChildrenAsync(categoryId, cancellationToken);
        // Only direct children are handled here: a moved child keeps its own children beneath it,
        // and a deleted one has its subtree removed by DeleteCategoryRecursivelyAsync.
        foreach (var child in children)
        {
            if (replacementId != null)
            {
                // Move children to the replacement category
                child.Move(replacementId);
            }
            else
            {
                // Recursively delete children (they must have no transactions)
                await DeleteCategoryRecursivelyAsync(child.Id, cancellationToken);
            }
        }

        // Finally delete the requested category
        await _categoryRepository.DeleteAsync(category, cancellationToken);

        await _unitOfWork.SaveChangesAsync(cancellationToken);

        return Unit.Value;
    }

    /// <summary>
    /// Returns true when the target category lies anywhere below the ancestor.
    /// </summary>
    private async Task<bool> IsDescendantAsync(CategoryId ancestorId, CategoryId targetId, CancellationToken cancellationToken)
    {
        // Depth-first walk below ancestorId with one GetChildrenAsync call per visited node,
        // returning true at the first match; a leaf ancestor yields false at once.
        var children = await _categoryRepository.GetChildrenAsync(ancestorId, cancellationToken);
        foreach (var child in children)
        {
            if (child.Id.Equals(targetId) || await IsDescendantAsync(child.Id, targetId, cancellationToken))
            {
                return true;
            }
        }

        return false;
    }

    private async Task ReassignTransactionsAsync(CategoryId fromCategoryId, CategoryId toCategoryId, CancellationToken cancellationToken)
    {
        // No date range is given, so all transactions of the category are returned.
        var transactions = await _transactionRepository.GetByCategoryAsync(fromCategoryId, null, null, true, cancellationToken);

        foreach (var transaction in transactions)
        {
            // Every transaction of the deleted category gets the replacement with Manual as its
            // source; no repository update call is made for them here.
            transaction.Categorize(toCategoryId, CategorySource.Manual);
        }
    }

    private async Task DeleteCategoryRecursivelyAsync(CategoryId categoryId, CancellationToken cancellationToken)
    {
        var category = await _categoryRepository.GetByIdAsync(categoryId, cancellationToken);
        
        // A child that cannot be loaded is ignored rather than reported.
        if (category == null)
        {
            return;
        }

        // Verify no transactions exist for this child category
        bool hasTransactions = await _categoryRepository.HasTransactionsAsync(categoryId, cancellationToken);
        // One descendant with transactions aborts the whole delete with ConflictException, so
        // Handle never reaches its SaveChangesAsync.
        if (hasTransactions)
        {
            throw new ConflictException($"Cannot delete category '{category.Name}' because it has transactions. Provide a replacement category.");
        }

        // Grandchildren are handled before this category is deleted, so the tree is removed from
        // the bottom up.
        var children = await _categoryRepository.GetChildrenAsync(categoryId, cancellationToken);
        foreach (var child in children)
        {
            await DeleteCategoryRecursivelyAsync(child.Id, cancellationToken);
        }

        await _categoryRepository.DeleteAsync(category, cancellationToken);
    }
}
