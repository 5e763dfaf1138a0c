/*
 * Wraps an upload request as a command whose result is a Guid.
 */
using RenlaRa.Application.Attachments.DTOs;
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Attachments.Commands.UploadAttachment;

public record UploadAttachmentCommand(UploadAttachmentRequest Request) : ICommand<Guid>;
