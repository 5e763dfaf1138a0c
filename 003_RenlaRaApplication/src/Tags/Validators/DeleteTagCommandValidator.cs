/*
 * Checks that a delete request carries a non-empty tag id and that a tag with that id can be
 * loaded from the repository.
 */
using FluentValidation;
using RenlaRa.Application.Tags.Commands.DeleteTag;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Tags.Validators;

/// <summary>
/// Validator for DeleteTagCommand.
/// </summary>
public class DeleteTagCommandValidator : AbstractValidator<DeleteTagCommand>
{
    private readonly ITagRepository _tagRepository;

    public DeleteTagCommandValidator(ITagRepository tagRepository)
    {
        _tagRepository = tagRepository;

        RuleFor(x => x.Id)
            .NotEmpty()
            .WithMessage("Tag ID is required.")
            .WithErrorCode("OL-TAG-020");

        // This rule is separate from the NotEmpty rule, so Guid.Empty still reaches the repository
        // lookup and can produce both errors.
        RuleFor(x => x.Id)
            .MustAsync(TagMustExist)
            .WithMessage("Tag not found.")
            .WithErrorCode("OL-TAG-021");
    }

    private async Task<bool> TagMustExist(Guid id, CancellationToken cancellationToken)
    {
        var tagId = new TagId(id);
        var tag = await _tagRepository.GetByIdAsync(tagId, cancellationToken);
        // Only whether a tag comes back matters; the loaded tag itself is discarded.
        return tag is not null;
    }
}
