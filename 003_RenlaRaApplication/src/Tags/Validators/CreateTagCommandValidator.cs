/*
 * Defines the rules for creating a tag: the name is required, is at most 50 characters and must
 * not already be used by another tag, while the optional color and icon only get length caps. The
 * uniqueness rule queries the repository, so the validator has to be run with ValidateAsync.
 */
using FluentValidation;
using RenlaRa.Application.Tags.Commands.CreateTag;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Tags.Validators;

/// <summary>
/// Validator for CreateTagCommand.
/// </summary>
public class CreateTagCommandValidator : AbstractValidator<CreateTagCommand>
{
    private readonly ITagRepository _tagRepository;

    public CreateTagCommandValidator(ITagRepository tagRepository)
    {
        _tagRepository = tagRepository;

        RuleFor(x => x.Request.Name)
            .NotEmpty()
            .WithMessage("Tag name is required.")
            .WithErrorCode("OL-TAG-001")
            .MaximumLength(50)
            .WithMessage("Tag name must not exceed 50 characters.")
            .WithErrorCode("OL-TAG-002");

        // This is a separate rule, so the repository lookup does not depend on the required and
        // length chain. A 51-character name fails OL-TAG-002 and is still checked for uniqueness.
        RuleFor(x => x.Request.Name)
            .MustAsync(BeUniqueName)
            .WithMessage("A tag with this name already exists.")
            .WithErrorCode("OL-TAG-003");

        When(x => x.Request.Color != null, () =>
        {
            RuleFor(x => x.Request.Color)
                .MaximumLength(20)
                .WithMessage("Color must not exceed 20 characters.");
        });

        When(x => x.Request.Icon != null, () =>
        {
            RuleFor(x => x.Request.Icon)
                .MaximumLength(50)
                .WithMessage("Icon must not exceed 50 characters.");
        });
    }

    private async Task<bool> BeUniqueName(string name, CancellationToken cancellationToken)
    {
        // Blank names return true here because the first rule already reports them as required, so
        // the same input does not get a second error.
        if (string.IsNullOrWhiteSpace(name))
            return true;

        return !await _tagRepository.ExistsWithNameAsync(name, ct: cancellationToken);
    }
}
