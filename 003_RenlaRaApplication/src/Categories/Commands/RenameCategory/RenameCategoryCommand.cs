/*
 * Renames a non-system category and rewrites the full path of every descendant from the renamed
 * category's new path. All changes are saved in one SaveChangesAsync call.
 */
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;
using RenlaRa.Application.Common;
using MediatR;
using RenlaRa.Domain.Common;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Common.Exceptions;

namespace RenlaRa.Application.Categories.Commands.RenameCategory;

public record RenameCategoryCommand(Guid Id, string NewName) : ICommand<Unit>;

public class RenameCategoryCommandHandler : IRequestHandler<RenameCategoryCommand, Unit>
{
    private readonly ICategoryRepository _categoryRepository;
    private readonly IUnitOfWork _unitOfWork;

    public RenameCategoryCommandHandler(
        ICategoryRepository categoryRepository,
        IUnitOfWork unitOfWork)
    {
        _categoryRepository = categoryRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task<Unit> Handle(RenameCategoryCommand command, CancellationToken cancellationToken)
    {
        var categoryId = new CategoryId(command.Id);
        var category = await _categoryRepository.GetByIdAsync(categoryId, cancellationToken);
        if (category == null)
        {
            throw new NotFoundException("Category", command.Id);
        }

        if (category.IsSystem)
        {
            throw new ConflictException("Cannot rename a system category.");
        }

        // Rename runs before GetFullPath below, so renamedPath already carries the new name.
        category.Rename(command.NewName);

        // Update all descendant paths by recomputing from the renamed category
        var descendants = await _categoryRepository.GetDescendantsAsync(categoryId, cancellationToken);
        var renamedPath = category.GetFullPath();
        // The map is seeded with the renamed category so that its direct children can find their
        // parent path.
        var paths = new Dictionary<CategoryId, string> { [categoryId] = renamedPath };

        foreach (var descendant in descendants)
        {
            // Descendants come parents first, so each one's parent path is already in paths and
            // grandchildren keep their intermediate parents.
            paths[descendant.Id] = descendant.ComputeFullPath(GetParentPath(descendant, paths));
        }

        // The new name and all recomputed descendant paths are committed together.
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        return Unit.Value;
    }

    /// <summary>
    /// The indexer throws KeyNotFoundException if the parent's path is not stored yet, so each
    /// descendant must come after its parent. The null-forgiving operator assumes every descendant
    /// has a ParentId.
    /// </summary>
    private static string GetParentPath(Category descendant, IReadOnlyDictionary<CategoryId, string> paths)
    {
        return paths[descendant.ParentId!];
    }
}
