using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Chat;

/// <summary>
/// Strongly typed identifier for ChatSession aggregate.
/// </summary>
public record ChatSessionId : GuidStronglyTypedId
{
    public ChatSessionId(Guid value) : base(value) { }

    /// <summary>
    /// Each call yields a fresh random Guid for a new session.
    /// </summary>
    public static ChatSessionId New() => new(Guid.NewGuid());

    /// <summary>
    /// Builds a new instance on every access rather than caching one.
    /// </summary>
    public static ChatSessionId Empty => new(Guid.Empty);
}
