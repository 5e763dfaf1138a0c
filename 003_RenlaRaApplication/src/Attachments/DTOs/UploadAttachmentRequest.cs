/*
 * Carries upload input with non-null defaults for name, MIME type and content. Entity type and ID
 * are optional and both are needed to link.
 */
using RenlaRa.Domain.Attachments;

namespace RenlaRa.Application.Attachments.DTOs;

public record UploadAttachmentRequest
{
    public string FileName { get; init; } = string.Empty;
    public string MimeType { get; init; } = string.Empty;
    public byte[] Content { get; init; } = [];
    public string? Description { get; init; }
    public AttachmentEntityType? EntityType { get; init; }
    public Guid? EntityId { get; init; }
    public AttachmentLinkType? LinkType { get; init; }
}
