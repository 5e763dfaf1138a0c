namespace RenlaRa.Domain.Chat;

/// <summary>
/// Author role of a chat message.
/// </summary>
public enum MessageRole
{
    /// <summary>
    /// Explicit values keep stored message roles stable.
    /// </summary>
    User = 0,
    Assistant = 1,
    System = 2
}
