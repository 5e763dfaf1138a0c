namespace RenlaRa.Domain.Attachments.Events;

using RenlaRa.Domain.Common;

/// <summary>Raised when attachment metadata (description) is changed.</summary>
public record AttachmentDescriptionUpdatedEvent(
    AttachmentId AttachmentId,
    string Description) : DomainEvent;

/// <summary>Raised when an attachment is linked to a business entity.</summary>
public record AttachmentLinkedEvent(
    AttachmentId AttachmentId,
    AttachmentEntityType EntityType,
    Guid EntityId,
    AttachmentLinkType LinkType) : DomainEvent;

/// <summary>Raised when an attachment is unlinked from a business entity.</summary>
public record AttachmentUnlinkedEvent(
    AttachmentId AttachmentId,
    AttachmentEntityType EntityType,
    Guid EntityId) : DomainEvent;

/// <summary>Raised when an attachment is deleted.</summary>
public record AttachmentDeletedEvent(
    AttachmentId AttachmentId,
    string FileName) : DomainEvent;
