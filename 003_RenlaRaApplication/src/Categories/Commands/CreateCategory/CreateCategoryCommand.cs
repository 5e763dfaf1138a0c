/*
 * Creates a category, either at the root or under an existing parent, and returns its ID. When a
 * parent ID is given the parent must exist, and its type replaces the requested type, so a child
 * always shares its parent's type. Appearance is set only if an icon or color was supplied, and
 * then the category is added and saved.
 */
using MediatR;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Common;
using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Categories.Commands.CreateCategory;

public record CreateCategoryCommand(CreateCategoryRequest Request) : ICommand<Guid>;

public class CreateCategoryCommandHandler : IRequestHandler<CreateCategoryCommand, Guid>
{
    private readonly ICategoryRepository _categoryRepository;
    private readonly IUnitOfWork _unitOfWork;

    public CreateCategoryCommandHandler(
        ICategoryRepository categoryRepository,
        IUnitOfWork unitOfWork)
    {
        _categoryRepository = categoryRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task<Guid> Handle(CreateCategoryCommand command, CancellationToken cancellationToken)
    {
        var request = command.Request;
        var type = request.Type;

        CategoryId? parentId = null;
        if (request.ParentId.HasValue)
        {
            parentId = new CategoryId(request.ParentId.Value);
            var parent = await _categoryRepository.GetByIdAsync(parentId, cancellationToken);
            if (parent == null)
            {
                // A missing parent stops creation before anything is added or saved.
                throw new NotFoundException("Category", request.ParentId.Value);
            }
            type = parent.Type; // Inherit type from parent
        }

        Category category;
        // parentId is non-null only when the request named a parent and that parent was found.
        if (parentId != null)
        {
            category = Category.CreateChild(request.Name, parentId, type, request.UsageType);
        }
        else
        {
            category = Category.CreateRoot(request.Name, type, request.UsageType);
        }

        // SetAppearance is skipped when both values are null; if only one is given, the other is
        // passed as null.
        if (request.Icon != null || request.Color != null)
        {
            category.SetAppearance(request.Icon, request.Color);
        }

        await _categoryRepository.AddAsync(category, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        return category.Id.Value;
    }
}
