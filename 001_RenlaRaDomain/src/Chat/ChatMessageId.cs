using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Chat;

/// <summary>
/// Strongly typed identifier for ChatMessage aggregate.
/// </summary>
public record ChatMessageId : GuidStronglyTypedId
{
    public ChatMessageId(Guid value) : base(value) { }

    /// <summary>
    /// Each call yields a fresh random Guid, so two messages never share an id by construction.
    /// </summary>
    public static ChatMessageId New() => new(Guid.NewGuid());

    /// <summary>
    /// Builds a new instance on every access rather than caching one.
    /// </summary>
    public static ChatMessageId Empty => new(Guid.Empty);
}
