/*
 * Immutable record for one link between an attachment and another entity, keeping each enum next
 * to its display name.
 */
namespace RenlaRa.Application.Attachments.DTOs;

using RenlaRa.Domain.Attachments;

public record AttachmentLinkDto
{
    public Guid Id { get; init; }
    public Guid AttachmentId { get; init; }
    public AttachmentEntityType EntityType { get; init; }
    /// <summary>
    /// Mapping fills this from EntityType.ToDisplayName(), and fills LinkTypeName the same way.
    /// </summary>
    public string EntityTypeName { get; init; }
    public Guid EntityId { get; init; }
    public AttachmentLinkType LinkType { get; init; }
    public string LinkTypeName { get; init; }
    public string? Notes { get; init; }
    public DateTime LinkedAt { get; init; }
}
