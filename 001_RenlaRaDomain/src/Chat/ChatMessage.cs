using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Chat;

/// <summary>
/// Represents a message within a chat session.
/// </summary>
public class ChatMessage : Entity<ChatMessageId>
{
    public ChatSessionId SessionId { get; private set; } = null!;
    public MessageRole Role { get; private set; }
    public string Content { get; private set; } = null!;
    /// <summary>
    /// Null means the count is not known yet, as opposed to zero tokens.
    /// </summary>
    public int? TokenCount { get; private set; }
    /// <summary>
    /// Zero-based position in the session; ChatSession passes the message count at the time of
    /// adding, so the first message is 0.
    /// </summary>
    public int OrderIndex { get; private set; }

    // Required for EF Core/Jdb
    private ChatMessage() { }

    private ChatMessage(
        ChatMessageId id,
        ChatSessionId sessionId,
        MessageRole role,
        string content,
        int orderIndex,
        int? tokenCount = null) : base(id)
    {
        // Blank content is rejected here as well as in ChatSession, so no factory can build an
        // empty message.
        Guard.NotNullOrWhiteSpace(content);

        SessionId = sessionId;
        Role = role;
        Content = content;
        OrderIndex = orderIndex;
        TokenCount = tokenCount;
    }

    /// <summary>
    /// Creates a new user message.
    /// </summary>
    public static ChatMessage CreateUserMessage(
        ChatSessionId sessionId,
        string content,
        int orderIndex)
    {
        // User and system messages start with no token count; only assistant messages can take one
        // at creation.
        return new ChatMessage(
            ChatMessageId.New(),
            sessionId,
            MessageRole.User,
            content,
            orderIndex);
    }

    /// <summary>
    /// Creates a new assistant message.
    /// </summary>
    public static ChatMessage CreateAssistantMessage(
        ChatSessionId sessionId,
        string content,
        int orderIndex,
        int? tokenCount = null)
    {
        return new ChatMessage(
            ChatMessageId.New(),
            sessionId,
            MessageRole.Assistant,
            content,
            orderIndex,
            tokenCount);
    }

    /// <summary>
    /// Creates a new system message.
    /// </summary>
    public static ChatMessage CreateSystemMessage(
        ChatSessionId sessionId,
        string content,
        int orderIndex)
    {
        return new ChatMessage(
            ChatMessageId.New(),
            sessionId,
            MessageRole.System,
            content,
            orderIndex);
    }

    /// <summary>
    /// Updates the token count for this message.
    /// </summary>
    public void SetTokenCount(int tokenCount)
    {
        // Negative counts are rejected; zero is allowed.
        Guard.InRange(tokenCount, 0, int.MaxValue);
        TokenCount = tokenCount;
    }
}
