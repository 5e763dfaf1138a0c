/*
 * Carries the data needed to link an attachment to an entity, with optional notes.
 */
using RenlaRa.Domain.Attachments;

namespace RenlaRa.Application.Attachments.DTOs;

public record LinkAttachmentRequest
{
    public Guid AttachmentId { get; init; }
    public AttachmentEntityType EntityType { get; init; }
    public Guid EntityId { get; init; }
    public AttachmentLinkType LinkType { get; init; }
    public string? Notes { get; init; }
}
