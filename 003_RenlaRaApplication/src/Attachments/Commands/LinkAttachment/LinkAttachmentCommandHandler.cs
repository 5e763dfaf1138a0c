/*
 * Loads an attachment with its links, adds a link to the requested entity through LinkToEntity,
 * stages the update, commits, and returns the created link's id. A missing attachment raises
 * NotFoundException before anything is written.
 */
using MediatR;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Attachments;

namespace RenlaRa.Application.Attachments.Commands.LinkAttachment;

public class LinkAttachmentCommandHandler : IRequestHandler<LinkAttachmentCommand, Guid>
{
    private readonly IAttachmentRepository _attachmentRepository;
    private readonly IUnitOfWork _unitOfWork;

    public LinkAttachmentCommandHandler(
        IAttachmentRepository attachmentRepository,
        IUnitOfWork unitOfWork)
    {
        _attachmentRepository = attachmentRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task<Guid> Handle(LinkAttachmentCommand command, CancellationToken cancellationToken)
    {
        var request = command.Request;
        var attachmentId = new AttachmentId(request.AttachmentId);

        var attachment = await _attachmentRepository.GetByIdWithLinksAsync(attachmentId, cancellationToken);
        if (attachment is null)
            throw new NotFoundException(nameof(Attachment), request.AttachmentId);

        // Unlike the URL-add path, EntityId is passed through even when it is Guid.Empty, and the
        // request's Notes are kept on the link.
        var link = attachment.LinkToEntity(
            request.EntityType,
            request.EntityId,
            request.LinkType,
            request.Notes);

        await _attachmentRepository.UpdateAsync(attachment, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        // The link's id is returned because callers already hold the attachment id from the
        // request.
        return link.Id.Value;
    }
}
