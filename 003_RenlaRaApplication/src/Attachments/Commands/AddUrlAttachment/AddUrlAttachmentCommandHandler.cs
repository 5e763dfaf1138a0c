/*
 * Builds a URL attachment from the command, links it to the named entity when one is given, stages
 * it in the repository and commits through the unit of work, then returns the attachment's id
 * rather than any link id.
 */
using MediatR;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Attachments;

namespace RenlaRa.Application.Attachments.Commands.AddUrlAttachment;

public class AddUrlAttachmentCommandHandler : IRequestHandler<AddUrlAttachmentCommand, Guid>
{
    private readonly IAttachmentRepository _attachmentRepository;
    private readonly IUnitOfWork _unitOfWork;

    public AddUrlAttachmentCommandHandler(
        IAttachmentRepository attachmentRepository,
        IUnitOfWork unitOfWork)
    {
        _attachmentRepository = attachmentRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task<Guid> Handle(AddUrlAttachmentCommand command, CancellationToken cancellationToken)
    {
        var attachment = Attachment.CreateUrl(
            command.Url,
            command.DisplayName,
            command.Description);

        // Guid.Empty means no target entity, so EntityType and LinkType are then ignored and the
        // attachment is saved unlinked; link notes are always null on this path.
        if (command.EntityId != Guid.Empty)
        {
            attachment.LinkToEntity(
                command.EntityType,
                command.EntityId,
                command.LinkType,
                null);
        }

        await _attachmentRepository.AddAsync(attachment, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        return attachment.Id.Value;
    }
}
