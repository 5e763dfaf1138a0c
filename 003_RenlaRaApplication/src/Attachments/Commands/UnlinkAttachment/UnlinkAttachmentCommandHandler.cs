/*
 * Removes the link between an attachment and one entity: it loads the attachment with its links,
 * lets UnlinkFromEntity drop the link matching the entity type and id, then stages the update and
 * commits. A missing attachment raises NotFoundException, and nothing is returned.
 */
using MediatR;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Attachments;

namespace RenlaRa.Application.Attachments.Commands.UnlinkAttachment;

public class UnlinkAttachmentCommandHandler : IRequestHandler<UnlinkAttachmentCommand>
{
    private readonly IAttachmentRepository _attachmentRepository;
    private readonly IUnitOfWork _unitOfWork;

    public UnlinkAttachmentCommandHandler(
        IAttachmentRepository attachmentRepository,
        IUnitOfWork unitOfWork)
    {
        _attachmentRepository = attachmentRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task Handle(UnlinkAttachmentCommand command, CancellationToken cancellationToken)
    {
        var attachmentId = new AttachmentId(command.AttachmentId);
        var attachment = await _attachmentRepository.GetByIdWithLinksAsync(attachmentId, cancellationToken);

        if (attachment is null)
            throw new NotFoundException(nameof(Attachment), command.AttachmentId);

        // The link is picked by entity type and id, not by a link id, so the command carries no
        // link identifier.
        attachment.UnlinkFromEntity(command.EntityType, command.EntityId);
        await _attachmentRepository.UpdateAsync(attachment, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
