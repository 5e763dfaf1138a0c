/*
 * Validates a rename request for a category. It checks that the ID is present and that the
 * category exists. The new name must be non-empty and at most 100 characters. A sibling under the
 * same parent may not already hold that name. The sibling check relies on the category cached by
 * the existence rule, so it runs only after that lookup has succeeded.
 */
using FluentValidation;
using RenlaRa.Application.Categories.Commands.RenameCategory;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Categories.Validators;

public class RenameCategoryCommandValidator : AbstractValidator<RenameCategoryCommand>
{
    private readonly ICategoryRepository _categoryRepository;
    /// <summary>
    /// Set by CategoryMustExist and read by the sibling check, supplying its ParentId and Id.
    /// </summary>
    private Domain.Categorization.Category? _category;

    public RenameCategoryCommandValidator(ICategoryRepository categoryRepository)
    {
        _categoryRepository = categoryRepository;

        RuleFor(x => x.Id)
            .NotEmpty()
            .WithMessage("Category ID is required.")
            .WithErrorCode("OL-CAT-020");

        RuleFor(x => x.Id)
            .MustAsync(CategoryMustExist)
            .WithMessage("Category not found.")
            .WithErrorCode("OL-CAT-021");

        RuleFor(x => x.NewName)
            .NotEmpty()
            .WithMessage("New name is required.")
            .WithErrorCode("OL-CAT-022")
            .MaximumLength(100)
            .WithMessage("Category name must not exceed 100 characters.")
            .WithErrorCode("OL-CAT-023");

        RuleFor(x => x.NewName)
            .MustAsync(NotDuplicateSibling)
            .WithMessage("A category with this name already exists at this level.")
            .WithErrorCode("OL-CAT-024")
            .When(x => _category != null);
    }

    private async Task<bool> CategoryMustExist(Guid id, CancellationToken cancellationToken)
    {
        var categoryId = new CategoryId(id);
        _category = await _categoryRepository.GetByIdAsync(categoryId, cancellationToken);
        return _category != null;
    }

    private async Task<bool> NotDuplicateSibling(RenameCategoryCommand command, string newName, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(newName) || _category == null) return true;
        // Keeping the current name passes without a lookup. The comparison is ordinal and
        // case-sensitive, so "food" to "Food" still reaches the repository check.
        if (_category.Name == newName) return true;

        // Passes the parent, the new name and the category's own Id. A true result from the
        // repository is reported as OL-CAT-024.
        return !await _categoryRepository.ExistsSiblingWithNameAsync(
            _category.ParentId, newName, _category.Id, cancellationToken);
    }
}
