/*
 * Validates a request to move a category under a new parent, or to no parent when NewParentId is
 * null. Rules run in declaration order when the validator is run with ValidateAsync, which the
 * MustAsync rules require. The existence rules load the category and the new parent into fields.
 * Later rules read those fields in their When conditions and predicates, so reordering the rules
 * would make those checks skip silently.
 */
using FluentValidation;
using RenlaRa.Application.Categories.Commands.MoveCategory;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Categories.Validators;

public class MoveCategoryCommandValidator : AbstractValidator<MoveCategoryCommand>
{
    private readonly ICategoryRepository _categoryRepository;
    /// <summary>
    /// Hold the entities loaded by the existence checks for the later rules. They are written
    /// during validation and stay set on the instance afterwards, so each validation depends on
    /// that run's lookups.
    /// </summary>
    private Domain.Categorization.Category? _category;
    private Domain.Categorization.Category? _newParent;

    public MoveCategoryCommandValidator(ICategoryRepository categoryRepository)
    {
        _categoryRepository = categoryRepository;

        RuleFor(x => x.Id)
            .NotEmpty()
            .WithMessage("Category ID is required.")
            .WithErrorCode("OL-CAT-030");

        RuleFor(x => x.Id)
            .MustAsync(CategoryMustExist)
            .WithMessage("Category not found.")
            .WithErrorCode("OL-CAT-031");

        RuleFor(x => x.NewParentId)
            .MustAsync(NewParentMustExist)
            .WithMessage("New parent category does not exist.")
            .WithErrorCode("OL-CAT-032")
            .When(x => x.NewParentId.HasValue);

        // Compares the raw Guids without a repository call, so this rule needs no loaded entity.
        RuleFor(x => x)
            .Must(CannotMoveToSelf)
            .WithMessage("A category cannot be moved to itself.")
            .WithErrorCode("OL-CAT-033")
            .When(x => x.NewParentId.HasValue);

        // Runs only when the moved category was found. If the category does not exist, only
        // OL-CAT-031 is reported, not a descendant error.
        RuleFor(x => x)
            .MustAsync(CannotMoveToDescendant)
            .WithMessage("A category cannot be moved to one of its descendants.")
            .WithErrorCode("OL-CAT-034")
            .When(x => x.NewParentId.HasValue && _category != null);

        // Both categories must have loaded, and their Type values must be exactly equal. The
        // message reads the loaded types from the fields.
        RuleFor(x => x)
            .Must(TypeMustBeCompatible)
            .WithMessage(x => $"Category type '{_category?.Type}' is not compatible with new parent type '{_newParent?.Type}'.")
            .WithErrorCode("OL-CAT-035")
            .When(x => x.NewParentId.HasValue && _category != null && _newParent != null);
    }

    private async Task<bool> CategoryMustExist(Guid id, CancellationToken cancellationToken)
    {
        var categoryId = new CategoryId(id);
        _category = await _categoryRepository.GetByIdAsync(categoryId, cancellationToken);
        return _category != null;
    }

    private async Task<bool> NewParentMustExist(Guid? newParentId, CancellationToken cancellationToken)
    {
        // Guard kept for direct calls; the rule's When condition already excludes a null parent.
        if (!newParentId.HasValue) return true;
        var parentId = new CategoryId(newParentId.Value);
        _newParent = await _categoryRepository.GetByIdAsync(parentId, cancellationToken);
        return _newParent != null;
    }

    private bool CannotMoveToSelf(MoveCategoryCommand command)
    {
        var newParentId = command.NewParentId;
        if (!newParentId.HasValue) return true;
        return command.Id != newParentId.Value;
    }

    private async Task<bool> CannotMoveToDescendant(MoveCategoryCommand command, CancellationToken cancellationToken)
    {
        if (!command.NewParentId.HasValue || _category == null) return true;

        var categoryId = new CategoryId(command.Id);
        var newParentId = new CategoryId(command.NewParentId.Value);
        var descendants = await _categoryRepository.GetDescendantsAsync(categoryId, cancellationToken);
        // For example, with tree A > B > C, moving A under C fails, because C is among A's
        // descendants.
        return !descendants.Any(d => d.Id == newParentId);
    }

    private bool TypeMustBeCompatible(MoveCategoryCommand command)
    {
        if (_category == null || _newParent == null) return true;
        return _category.Type == _newParent.Type;
    }
}
