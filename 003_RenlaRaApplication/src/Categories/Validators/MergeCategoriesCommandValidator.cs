/*
 * Checks a request to merge one category into another. Both IDs must be present and different, and
 * then each is looked up and stored in _source and _target. The type-match and system-category
 * rules sit in When blocks that read those fields, so they depend on the lookups having run
 * earlier in the same validation pass. A failed lookup switches off the rules that depend on it,
 * leaving only the not-found error.
 */
using RenlaRa.Application.Categories.Commands.MergeCategories;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;
using FluentValidation;

namespace RenlaRa.Application.Categories.Validators;

public class MergeCategoriesCommandValidator : AbstractValidator<MergeCategoriesCommand>
{
    private readonly ICategoryRepository _categoryRepository;
    /// <summary>
    /// Filled by SourceMustExist and TargetMustExist. It is null if the lookup failed or has not
    /// run.
    /// </summary>
    private Category? _source;
    private Category? _target;

    public MergeCategoriesCommandValidator(ICategoryRepository categoryRepository)
    {
        _categoryRepository = categoryRepository;

        RuleFor(x => x.SourceId)
            .NotEmpty()
            .WithMessage("Source category ID is required.")
            .WithErrorCode("OL-CAT-050");

        RuleFor(x => x.TargetId)
            .NotEmpty()
            .WithMessage("Target category ID is required.")
            .WithErrorCode("OL-CAT-051");

        // This rule has no guard against empty IDs. Two empty GUIDs are equal, so both required
        // errors and this one are reported together.
        RuleFor(x => x)
            .Must(SourceAndTargetCannotBeSame)
            .WithMessage("Source and target categories cannot be the same.")
            .WithErrorCode("OL-CAT-052");

        RuleFor(x => x.SourceId)
            .MustAsync(SourceMustExist)
            .WithMessage("Source category not found.")
            .WithErrorCode("OL-CAT-053");

        RuleFor(x => x.TargetId)
            .MustAsync(TargetMustExist)
            .WithMessage("Target category not found.")
            .WithErrorCode("OL-CAT-054");

        // The predicate is checked when these rules run, not when they are declared. It therefore
        // sees the fields set by the existence rules above.
        When(x => _source is not null && _target is not null, () =>
        {
            RuleFor(x => x)
                .Must(MustBeSameType)
                .WithMessage(_ => $"Cannot merge categories of different types. Source is '{_source?.Type}', target is '{_target?.Type}'.")
                .WithErrorCode("OL-CAT-055");
        });

        When(x => _source is not null, () =>
        {
            RuleFor(x => x)
                .Must(SourceCannotBeSystem)
                .WithMessage("Cannot merge a system category.")
                .WithErrorCode("OL-CAT-056");
        });
    }

    private bool SourceAndTargetCannotBeSame(MergeCategoriesCommand command)
    {
        return command.SourceId != command.TargetId;
    }

    private async Task<bool> SourceMustExist(Guid sourceId, CancellationToken cancellationToken)
    {
        var categoryId = new CategoryId(sourceId);
        _source = await _categoryRepository.GetByIdAsync(categoryId, cancellationToken);
        return _source is not null;
    }

    private async Task<bool> TargetMustExist(Guid targetId, CancellationToken cancellationToken)
    {
        var categoryId = new CategoryId(targetId);
        _target = await _categoryRepository.GetByIdAsync(categoryId, cancellationToken);
        return _target is not null;
    }

    private bool MustBeSameType(MergeCategoriesCommand command)
    {
        if (_source is null || _target is null)
            return true;

        return _source.Type == _target.Type;
    }

    private bool SourceCannotBeSystem(MergeCategoriesCommand command)
    {
        return _source is null || !_source.IsSystem;
    }
}
