/*
 * Changes an existing attachment's description: it loads the attachment by id, throws
 * NotFoundException if absent, applies UpdateDescription, then stages the update and commits with
 * one SaveChangesAsync call.
 */
using MediatR;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Attachments;

namespace RenlaRa.Application.Attachments.Commands.UpdateAttachment;

public class UpdateAttachmentCommandHandler : IRequestHandler<UpdateAttachmentCommand>
{
    private readonly IAttachmentRepository _attachmentRepository;
    private readonly IUnitOfWork _unitOfWork;

    public UpdateAttachmentCommandHandler(
        IAttachmentRepository attachmentRepository,
        IUnitOfWork unitOfWork)
    {
        _attachmentRepository = attachmentRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task Handle(UpdateAttachmentCommand command, CancellationToken cancellationToken)
    {
        var request = command.Request;
        var attachmentId = new AttachmentId(request.AttachmentId);

        // Loads without links, unlike the link and unlink handlers, which use
        // GetByIdWithLinksAsync.
        var attachment = await _attachmentRepository.GetByIdAsync(attachmentId, cancellationToken);
        if (attachment is null)
            throw new NotFoundException(nameof(Attachment), request.AttachmentId);

        // Description is the only request field read besides the id, so other attachment data is
        // left as it was.
        attachment.UpdateDescription(request.Description);

        await _attachmentRepository.UpdateAsync(attachment, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
