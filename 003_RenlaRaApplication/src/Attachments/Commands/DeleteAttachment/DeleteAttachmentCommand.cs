/*
 * Defaults to a soft delete; PermanentDelete true also removes unreferenced blobs.
 */
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Attachments.Commands.DeleteAttachment;

public record DeleteAttachmentCommand(
    Guid AttachmentId,
    bool PermanentDelete = false
) : ICommand;
