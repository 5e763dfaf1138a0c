/*
 * Wraps a LinkAttachmentRequest; handling it returns the new link's id, not the attachment's.
 */
using RenlaRa.Application.Attachments.DTOs;
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Attachments.Commands.LinkAttachment;

public record LinkAttachmentCommand(
    LinkAttachmentRequest Request
) : ICommand<Guid>;
