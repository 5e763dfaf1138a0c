using RenlaRa.Application.Common;
using RenlaRa.Domain.Attachments;

namespace RenlaRa.Application.Attachments.Commands.AddLinkedFileAttachment;

/// <summary>
/// Command to add a linked file attachment (local path or network share).
/// Stores only the path reference, not the file contents.
/// </summary>
/// <param name="FilePath">Full path to the file on local drive or network share.</param>
/// <param name="EntityType">Optional: Type of entity to link (Merchant or Transaction).</param>
/// <param name="EntityId">Optional: ID of entity to link.</param>
/// <param name="LinkType">How the file is linked (Receipt, Statement, Confirmation, etc.).</param>
/// <param name="Description">Optional description of the file.</param>
public record AddLinkedFileAttachmentCommand(
    string FilePath,
    AttachmentEntityType EntityType,
    Guid EntityId,
    AttachmentLinkType LinkType = AttachmentLinkType.Receipt,
    string? Description = null
) : ICommand<Guid>;
