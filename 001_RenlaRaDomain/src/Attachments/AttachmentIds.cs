using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Attachments;

/// <summary>
/// Strongly-typed identifier for the Attachment aggregate.
/// </summary>
public record AttachmentId : GuidStronglyTypedId
{
    public AttachmentId(Guid value) : base(value) { }

    public static AttachmentId New() => new(Guid.NewGuid());
}

/// <summary>
/// Strongly-typed identifier for an AttachmentLink.
/// </summary>
public record AttachmentLinkId : GuidStronglyTypedId
{
    public AttachmentLinkId(Guid value) : base(value) { }

    public static AttachmentLinkId New() => new(Guid.NewGuid());
}

/// <summary>
/// Strongly-typed identifier for an AttachmentSource.
/// </summary>
public record AttachmentSourceId : GuidStronglyTypedId
{
    public AttachmentSourceId(Guid value) : base(value) { }
}
