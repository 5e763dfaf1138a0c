/*
 * Carries a description change for one attachment.
 */
namespace RenlaRa.Application.Attachments.DTOs;

public record UpdateAttachmentRequest
{
    public Guid AttachmentId { get; init; }
    public string? Description { get; init; }
}
