/*
 * Names one attachment link by its attachment id plus the entity type and id pair.
 */
using RenlaRa.Application.Common;
using RenlaRa.Domain.Attachments;

namespace RenlaRa.Application.Attachments.Commands.UnlinkAttachment;

public record UnlinkAttachmentCommand(
    Guid AttachmentId,
    AttachmentEntityType EntityType,
    Guid EntityId
) : ICommand;
