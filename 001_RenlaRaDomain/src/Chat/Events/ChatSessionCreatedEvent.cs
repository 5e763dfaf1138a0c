namespace RenlaRa.Domain.Chat.Events;

/// <summary>
/// Domain event raised when a chat session is created.
/// </summary>
public record ChatSessionCreatedEvent(
    ChatSessionId SessionId,
    string Title,
    AIProvider Provider) : Common.DomainEvent;

/// <summary>
/// Domain event raised when a chat session is updated.
/// </summary>
public record ChatSessionUpdatedEvent(
    ChatSessionId SessionId,
    string PropertyName) : Common.DomainEvent;

/// <summary>
/// Domain event raised when the AI provider changes.
/// </summary>
public record ChatSessionProviderChangedEvent(
    ChatSessionId SessionId,
    AIProvider NewProvider) : Common.DomainEvent;

/// <summary>
/// Domain event raised when the chat mode changes.
/// </summary>
public record ChatSessionModeChangedEvent(
    ChatSessionId SessionId,
    ChatMode NewMode) : Common.DomainEvent;
