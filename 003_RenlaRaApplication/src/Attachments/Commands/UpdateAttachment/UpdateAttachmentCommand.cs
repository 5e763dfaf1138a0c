/*
 * Wraps an UpdateAttachmentRequest whose attachment id selects the row to change.
 */
using RenlaRa.Application.Attachments.DTOs;
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Attachments.Commands.UpdateAttachment;

public record UpdateAttachmentCommand(
    UpdateAttachmentRequest Request
) : ICommand;
