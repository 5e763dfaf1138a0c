using FluentValidation;
using RenlaRa.Application.Categories.Commands.UpdateCategory;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Categories.Validators;

/// <summary>
/// Validator for UpdateCategoryCommand.
/// </summary>
public class UpdateCategoryCommandValidator : AbstractValidator<UpdateCategoryCommand>
{
    private readonly ICategoryRepository _categoryRepository;
    /// <summary>
    /// Set by CategoryMustExist and read by the sibling-name rule, so one validator instance holds
    /// state from a single run and must not validate commands concurrently.
    /// </summary>
    private Category? _category;

    /// <summary>
    /// Rules run in declaration order, so the existence check loads _category before the name rules
    /// read it.
    /// </summary>
    public UpdateCategoryCommandValidator(ICategoryRepository categoryRepository)
    {
        _categoryRepository = categoryRepository;

        // Rule 1: ID is required
        RuleFor(x => x.Id)
            .NotEmpty().WithMessage("Category ID is required.")
            .WithErrorCode("OL-CAT-010");

        // Rule 1b: Category must exist
        RuleFor(x => x.Id)
            .MustAsync(CategoryMustExist)
            .WithMessage("Category not found.")
            .WithErrorCode("OL-CAT-011");

        // Rule 2: If provided, name must not exceed 100 characters
        RuleFor(x => x.Request.Name)
            .MaximumLength(100).WithMessage("Category name must not exceed 100 characters.")
            .WithErrorCode("OL-CAT-012")
            .When(x => x.Request.Name != null);

        // Rule 3: If name provided, it must not duplicate a sibling (cross-validation)
        RuleFor(x => x.Request.Name)
            .MustAsync((command, name, cancellationToken) => NotDuplicateSibling(command, name, cancellationToken))
            .WithMessage("A category with this name already exists at this level.")
            .WithErrorCode("OL-CAT-013")
            .When(x => x.Request.Name != null && _category != null);

        // Rule 4: If provided, usage type must be valid enum
        RuleFor(x => x.Request.UsageType)
            .IsInEnum().WithMessage("Invalid usage type.")
            .When(x => x.Request.UsageType.HasValue);
    }

    /// <summary>
    /// Also caches the loaded category for NotDuplicateSibling; an unknown id leaves it null, which
    /// makes the duplicate check pass.
    /// </summary>
    private async Task<bool> CategoryMustExist(Guid id, CancellationToken cancellationToken)
    {
        var categoryId = new CategoryId(id);
        _category = await _categoryRepository.GetByIdAsync(categoryId, cancellationToken);
        return _category != null;
    }

    /// <summary>
    /// Whitespace-only names pass here as well as null ones.
    /// </summary>
    private async Task<bool> NotDuplicateSibling(UpdateCategoryCommand command, string? name, CancellationToken cancellationToken)
    {
        // Allow null names (we're not changing the name)
        if (string.IsNullOrWhiteSpace(name) || _category == null)
            return true;

        // Keeping the current name is always allowed
        if (_category.Name == name)
            return true;

        // Check if name would conflict with another sibling
        // Pass current category ID so we don't conflict with ourselves
        return !await _categoryRepository.ExistsSiblingWithNameAsync(
            _category.ParentId,
            name,
            _category.Id,
            cancellationToken);
    }
}
