using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Chat.Events;

/// <summary>
/// Event raised when a message is added to a chat session.
/// </summary>
public record ChatMessageAddedEvent(
    ChatSessionId SessionId,
    ChatMessageId MessageId,
    MessageRole Role) : DomainEvent;

/// <summary>
/// Event raised when a chat session is archived.
/// </summary>
public record ChatSessionArchivedEvent(ChatSessionId SessionId) : DomainEvent;

/// <summary>
/// Event raised when a chat session is unarchived.
/// </summary>
public record ChatSessionUnarchivedEvent(ChatSessionId SessionId) : DomainEvent;

/// <summary>
/// Event raised when a chat session is cleared (messages deleted).
/// </summary>
public record ChatSessionClearedEvent(ChatSessionId SessionId) : DomainEvent;

/// <summary>
/// Event raised when a chat session is deleted.
/// </summary>
public record ChatSessionDeletedEvent(ChatSessionId SessionId, string Title) : DomainEvent;
