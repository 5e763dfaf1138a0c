/*
 * Turns the command into an attachment that records only a file path and optional description. It
 * links the attachment to an entity only when a non-empty id is given, adds it through the
 * repository, commits through the unit of work, and returns the new id's Guid.
 */
using MediatR;
using RenlaRa.Domain.Attachments;
using RenlaRa.Application.Common.Interfaces;

namespace RenlaRa.Application.Attachments.Commands.AddLinkedFileAttachment;

/// <summary>
/// Handler for AddLinkedFileAttachmentCommand.
/// Creates a linked file reference (no file data stored).
/// </summary>
public class AddLinkedFileAttachmentCommandHandler : IRequestHandler<AddLinkedFileAttachmentCommand, Guid>
{
    private readonly IAttachmentRepository _attachmentRepository;
    private readonly IUnitOfWork _unitOfWork;

    public AddLinkedFileAttachmentCommandHandler(
        IAttachmentRepository attachmentRepository,
        IUnitOfWork unitOfWork)
    {
        _attachmentRepository = attachmentRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task<Guid> Handle(AddLinkedFileAttachmentCommand command, CancellationToken cancellationToken)
    {
        // Create linked file attachment
        var attachment = Attachment.CreateLinkedFile(
            command.FilePath,
            command.Description);

        // Link to entity if provided
        if (command.EntityId != Guid.Empty)
        {
            // An empty EntityId means no link, so EntityType and LinkType, including the Receipt
            // default, go unused.
            attachment.LinkToEntity(
                command.EntityType,
                command.EntityId,
                command.LinkType);
        }

        // Save to database
        await _attachmentRepository.AddAsync(attachment, cancellationToken);
        // The commit comes after linking, so the link is saved together with the attachment.
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        return attachment.Id.Value;
    }
}
