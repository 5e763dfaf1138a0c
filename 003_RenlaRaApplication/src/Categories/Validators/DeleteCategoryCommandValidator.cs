/*
 * Checks a category deletion request against the repository before it runs. The existence rule
 * loads the category into _category, and the later system-category and same-type rules read that
 * field. Those rules therefore rely on running after it, in declaration order, within one
 * validation pass. The optional replacement must exist, must differ from the deleted ID and must
 * have the deleted category's type.
 */
using RenlaRa.Application.Categories.Commands.DeleteCategory;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;
using FluentValidation;

namespace RenlaRa.Application.Categories.Validators;

public class DeleteCategoryCommandValidator : AbstractValidator<DeleteCategoryCommand>
{
    private readonly ICategoryRepository _categoryRepository;
    /// <summary>
    /// Set only by CategoryMustExist. Null means the lookup has not run or found nothing, and that
    /// switches off the rules that need the category.
    /// </summary>
    private Category? _category;

    public DeleteCategoryCommandValidator(ICategoryRepository categoryRepository)
    {
        _categoryRepository = categoryRepository;

        RuleFor(x => x.Id)
            .NotEmpty()
            .WithMessage("Category ID is required.")
            .WithErrorCode("OL-CAT-040");

        RuleFor(x => x.Id)
            .MustAsync(CategoryMustExist)
            .WithMessage("Category not found.")
            .WithErrorCode("OL-CAT-041");

        // The When condition is checked when this rule runs, which is after the lookup above. A
        // missing category therefore gives only the not-found error, not a system-category error
        // as well.
        RuleFor(x => x)
            .Must(CannotDeleteSystemCategory)
            .WithMessage("System categories cannot be deleted.")
            .WithErrorCode("OL-CAT-042")
            .When(x => _category is not null);

        RuleFor(x => x.ReplacementCategoryId)
            .MustAsync(ReplacementMustExist)
            .WithMessage("Replacement category does not exist.")
            .WithErrorCode("OL-CAT-043")
            .When(x => x.ReplacementCategoryId.HasValue);

        // Deleting a category into itself is rejected. This check does not depend on the
        // replacement lookup, so it runs even when that lookup fails.
        RuleFor(x => x.ReplacementCategoryId)
            .Must((command, replacementId) => replacementId != command.Id)
            .WithMessage("Replacement category must differ from the category being deleted.")
            .When(x => x.ReplacementCategoryId.HasValue);

        // Loads the replacement again rather than reusing the lookup from ReplacementMustExist. A
        // missing replacement passes here, so only the existence error reports it.
        RuleFor(x => x)
            .MustAsync(ReplacementMustBeSameType)
            .WithMessage("Replacement category must be the same type.")
            .WithErrorCode("OL-CAT-044")
            .When(x => x.ReplacementCategoryId.HasValue && _category is not null);
    }

    private async Task<bool> CategoryMustExist(Guid id, CancellationToken cancellationToken)
    {
        var categoryId = new CategoryId(id);
        _category = await _categoryRepository.GetByIdAsync(categoryId, cancellationToken);
        return _category is not null;
    }

    private bool CannotDeleteSystemCategory(DeleteCategoryCommand command)
    {
        return _category is null || !_category.IsSystem;
    }

    private async Task<bool> ReplacementMustExist(Guid? replacementId, CancellationToken cancellationToken)
    {
        if (!replacementId.HasValue)
            return true;

        var categoryId = new CategoryId(replacementId.Value);
        var replacement = await _categoryRepository.GetByIdAsync(categoryId, cancellationToken);
        return replacement is not null;
    }

    private async Task<bool> ReplacementMustBeSameType(DeleteCategoryCommand command, CancellationToken cancellationToken)
    {
        if (!command.ReplacementCategoryId.HasValue || _category is null)
            return true;

        var replacementId = new CategoryId(command.ReplacementCategoryId.Value);
        var replacement = await _categoryRepository.GetByIdAsync(replacementId, cancellationToken);

        if (replacement is null)
            return true;

        return _category.Type == replacement.Type;
    }
}
