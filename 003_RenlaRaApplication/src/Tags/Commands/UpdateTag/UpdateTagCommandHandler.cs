/*
 * Updates a tag's name and appearance from a partial request. The handler loads the tag or throws
 * NotFoundException, applies only the fields that were sent, then updates and commits.
 */
using MediatR;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Tags.Commands.UpdateTag;

public class UpdateTagCommandHandler : IRequestHandler<UpdateTagCommand>
{
    private readonly ITagRepository _tagRepository;
    private readonly IUnitOfWork _unitOfWork;

    public UpdateTagCommandHandler(ITagRepository tagRepository, IUnitOfWork unitOfWork)
    {
        _tagRepository = tagRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task Handle(UpdateTagCommand command, CancellationToken cancellationToken)
    {
        var tag = await _tagRepository.GetByIdAsync(new TagId(command.Id), cancellationToken)
            ?? throw new NotFoundException(nameof(Tag), command.Id);

        var request = command.Request;
        // A null, empty or whitespace name leaves the current name unchanged.
        if (!string.IsNullOrWhiteSpace(request.Name))
            tag.Rename(request.Name);

        // A sent field replaces its value and an unsent one keeps the tag's current value. For
        // example, a new colour with no icon calls SetAppearance with the new colour and the
        // existing icon. An empty string counts as sent.
        if (request.Color != null || request.Icon != null)
            tag.SetAppearance(request.Color ?? tag.Color, request.Icon ?? tag.Icon);

        await _tagRepository.UpdateAsync(tag, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
