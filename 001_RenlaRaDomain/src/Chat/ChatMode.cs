namespace RenlaRa.Domain.Chat;

/// <summary>
/// Scope of a chat conversation.
/// </summary>
public enum ChatMode
{
    /// <summary>
    /// Conversation about the application's own financial data.
    /// </summary>
    RenlaRa = 0,

    /// <summary>
    /// General-purpose conversation.
    /// </summary>
    General = 1
}
