/*
 * Validates an update request. The tag id must be non-empty and belong to an existing tag. The
 * name, color and icon are each checked only when the request supplies them. A supplied name is
 * limited to 50 characters and must not clash with another tag's name, and the tag's own id is
 * passed to the repository as the id to exclude.
 */
using FluentValidation;
using RenlaRa.Application.Tags.Commands.UpdateTag;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Tags.Validators;

/// <summary>
/// Validator for UpdateTagCommand.
/// </summary>
public class UpdateTagCommandValidator : AbstractValidator<UpdateTagCommand>
{
    private readonly ITagRepository _tagRepository;

    public UpdateTagCommandValidator(ITagRepository tagRepository)
    {
        _tagRepository = tagRepository;

        RuleFor(x => x.Id)
            .NotEmpty()
            .WithMessage("Tag ID is required.")
            .WithErrorCode("OL-TAG-010");

        RuleFor(x => x.Id)
            .MustAsync(TagMustExist)
            .WithMessage("Tag not found.")
            .WithErrorCode("OL-TAG-011");

        // A null Name skips both name rules. An empty string is not null, so it still goes through
        // them.
        When(x => x.Request.Name != null, () =>
        {
            RuleFor(x => x.Request.Name)
                .MaximumLength(50)
                .WithMessage("Tag name must not exceed 50 characters.")
                .WithErrorCode("OL-TAG-012");
        });

        When(x => x.Request.Name != null, () =>
        {
            // The rule targets the whole command because the check needs both Id and Request.Name.
            RuleFor(x => x)
                .MustAsync(NameMustBeUnique)
                .WithMessage("A tag with this name already exists.")
                .WithErrorCode("OL-TAG-013");
        });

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

    private async Task<bool> TagMustExist(Guid id, CancellationToken cancellationToken)
    {
        var tagId = new TagId(id);
        var tag = await _tagRepository.GetByIdAsync(tagId, cancellationToken);
        return tag is not null;
    }

    private async Task<bool> NameMustBeUnique(UpdateTagCommand command, CancellationToken cancellationToken)
    {
        // Empty or whitespace-only names return true without a repository lookup.
        if (string.IsNullOrWhiteSpace(command.Request.Name))
            return true;

        var exclude = new TagId(command.Id);
        return !await _tagRepository.ExistsWithNameAsync(command.Request.Name, exclude, cancellationToken);
    }
}
