/*
 * Validates a create-category request with FluentValidation. It checks that the name is present,
 * not too long and not already used by a sibling, that any given parent exists, that the type
 * matches the parent's type, and that both enums hold defined values. The parent lookup stores the
 * loaded category in a field that the later type rule and its message read. The parent rule must
 * therefore stay declared before the type rule.
 */
using FluentValidation;
using RenlaRa.Application.Categories.Commands.CreateCategory;
using RenlaRa.Domain.Categorization;

namespace RenlaRa.Application.Categories.Validators;

/// <summary>
/// Validator for creating a new category.
/// </summary>
public class CreateCategoryCommandValidator : AbstractValidator<CreateCategoryCommand>
{
    private readonly ICategoryRepository _categoryRepository;
    /// <summary>
    /// Set only by ParentMustExist. Null means no parent was given or none was found, which turns
    /// the type-matching rule off.
    /// </summary>
    private Category? _parentCategory;

    public CreateCategoryCommandValidator(ICategoryRepository categoryRepository)
    {
        _categoryRepository = categoryRepository;

        RuleFor(x => x.Request.Name)
            .NotEmpty().WithMessage("Category name is required.").WithErrorCode("OL-CAT-001")
            .MaximumLength(100).WithMessage("Category name must not exceed 100 characters.").WithErrorCode("OL-CAT-002");

        // A parent id that finds no category fails with OL-CAT-003 and leaves _parentCategory
        // null, so the type check below is skipped rather than failing too.
        RuleFor(x => x.Request.ParentId)
            .MustAsync(ParentMustExist).WithMessage("Parent category does not exist.").WithErrorCode("OL-CAT-003")
            .When(x => x.Request.ParentId.HasValue);

        // Runs for every request, with or without a parent, so uniqueness is checked at whichever
        // level the category would be created.
        RuleFor(x => x.Request.Name)
            .MustAsync(NotDuplicateSibling).WithMessage("A category with this name already exists at this level.").WithErrorCode("OL-CAT-004");

        RuleFor(x => x.Request.Type)
            .Must(TypeMustMatchParent).WithMessage(x => $"Category type must match parent type '{_parentCategory?.Type}'.").WithErrorCode("OL-CAT-005")
            .When(x => x.Request.ParentId.HasValue && _parentCategory is not null);

        RuleFor(x => x.Request.Type)
            .IsInEnum().WithMessage("Invalid category type.").WithErrorCode("OL-CAT-006");

        RuleFor(x => x.Request.UsageType)
            .IsInEnum().WithMessage("Invalid usage type.");
    }

    private async Task<bool> ParentMustExist(Guid? parentId, CancellationToken cancellationToken)
    {
        if (!parentId.HasValue)
            return true;

        var categoryId = new Domain.Transactions.CategoryId(parentId.Value);
        _parentCategory = await _categoryRepository.GetByIdAsync(categoryId, cancellationToken);
        return _parentCategory is not null;
    }

    private async Task<bool> NotDuplicateSibling(CreateCategoryCommand command, string name, CancellationToken cancellationToken)
    {
        // Blank names pass here so that only the NotEmpty error (OL-CAT-001) is reported for them,
        // without an extra repository call.
        if (string.IsNullOrWhiteSpace(name))
            return true;

        var parentId = command.Request.ParentId.HasValue 
            ? new Domain.Transactions.CategoryId(command.Request.ParentId.Value) 
            : null;
        var exists = await _categoryRepository.ExistsSiblingWithNameAsync(parentId, name, null, cancellationToken);
        return !exists;
    }

    private bool TypeMustMatchParent(CreateCategoryCommand command, CategoryType type)
    {
        if (_parentCategory is null)
            return true;

        // A request type that differs from the loaded parent's type fails with OL-CAT-005, and the
        // message shows the parent's type.
        return type == _parentCategory.Type;
    }
}
