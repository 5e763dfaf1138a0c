/*
 * Requests storing a URL as an attachment, optionally linked to an entity; handling it returns the
 * new attachment's id.
 */
using RenlaRa.Application.Common;
using RenlaRa.Domain.Attachments;

namespace RenlaRa.Application.Attachments.Commands.AddUrlAttachment;

public record AddUrlAttachmentCommand(
    string Url,
    AttachmentEntityType EntityType,
    Guid EntityId,
    string? DisplayName = null,
    AttachmentLinkType LinkType = AttachmentLinkType.Supporting,
    string? Description = null
) : ICommand<Guid>;
