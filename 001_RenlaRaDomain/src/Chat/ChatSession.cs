using RenlaRa.Domain.Chat.Events;
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Chat;

/// <summary>
/// Represents a chat conversation session.
/// Aggregate root for chat functionality.
/// </summary>
public class ChatSession : AggregateRoot<ChatSessionId>
{
    public string Title { get; private set; } = null!;
    public AIProvider Provider { get; private set; }
    public ChatMode Mode { get; private set; }
    public bool IsArchived { get; private set; }

    // Navigation property
    private readonly List<ChatMessage> _messages = new();
    public IReadOnlyList<ChatMessage> Messages => _messages.AsReadOnly();

    public int MessageCount => _messages.Count;
    public DateTime LastMessageAt { get; private set; }
    /// <summary>
    /// Takes at most the first 100 characters of the first user message, e.g. a 250-character
    /// message yields 100 characters; null when there is no user message.
    /// </summary>
    public string? Preview => _messages.FirstOrDefault(m => m.Role == MessageRole.User)?.Content?.Substring(0, Math.Min(100, _messages.First(m => m.Role == MessageRole.User).Content.Length));
    /// <summary>
    /// Sums only known counts, so messages without a count add nothing; an empty session gives 0,
    /// not null.
    /// </summary>
    public int? TotalTokens => _messages.Where(m => m.TokenCount.HasValue).Sum(m => m.TokenCount);

    // Required for EF Core/Jdb
    private ChatSession() { }

    private ChatSession(
        ChatSessionId id,
        string title,
        AIProvider provider,
        ChatMode mode) : base(id)
    {
        Guard.NotNullOrWhiteSpace(title);
        // The limit is checked before trimming, so a 205-character title that trims to 195 is
        // still rejected.
        Guard.MaxLength(title, 200);

        Title = title.Trim();
        Provider = provider;
        Mode = mode;
        LastMessageAt = DateTime.UtcNow;

        AddDomainEvent(new ChatSessionCreatedEvent(Id, Title, Provider));
    }

    /// <summary>
    /// Creates a new chat session with a title.
    /// </summary>
    public static ChatSession Create(string title, AIProvider provider, ChatMode mode = ChatMode.RenlaRa)
    {
        return new ChatSession(ChatSessionId.New(), title, provider, mode);
    }

    /// <summary>
    /// Creates a new chat session with default title.
    /// </summary>
    public static ChatSession CreateNew(AIProvider provider, ChatMode mode = ChatMode.RenlaRa)
    {
        // Uses local time for the label, while LastMessageAt is kept in UTC.
        var title = $"New Chat - {DateTime.Now:MMM dd, yyyy h:mm tt}";
        return new ChatSession(ChatSessionId.New(), title, provider, mode);
    }

    /// <summary>
    /// Adds a user message to the session.
    /// </summary>
    public ChatMessage AddUserMessage(string content)
    {
        Guard.NotNullOrWhiteSpace(content);

        // The current count becomes the new message's OrderIndex, keeping indexes contiguous from
        // 0 while messages are only appended.
        var message = ChatMessage.CreateUserMessage(Id, content, _messages.Count);
        _messages.Add(message);
        LastMessageAt = DateTime.UtcNow;
        IncrementVersion();

        AddDomainEvent(new ChatMessageAddedEvent(Id, message.Id, MessageRole.User));

        return message;
    }

    /// <summary>
    /// Adds an assistant message to the session.
    /// </summary>
    public ChatMessage AddAssistantMessage(string content, int? tokenCount = null)
    {
        Guard.NotNullOrWhiteSpace(content);

        var message = ChatMessage.CreateAssistantMessage(Id, content, _messages.Count, tokenCount);
        _messages.Add(message);
        LastMessageAt = DateTime.UtcNow;
        IncrementVersion();

        AddDomainEvent(new ChatMessageAddedEvent(Id, message.Id, MessageRole.Assistant));

        return message;
    }

    /// <summary>
    /// Adds a system message to the session.
    /// </summary>
    public ChatMessage AddSystemMessage(string content)
    {
        Guard.NotNullOrWhiteSpace(content);

        // System messages leave LastMessageAt unchanged and raise no added event, unlike user and
        // assistant messages.
        var message = ChatMessage.CreateSystemMessage(Id, content, _messages.Count);
        _messages.Add(message);
        IncrementVersion();

        return message;
    }

    /// <summary>
    /// Updates the session title.
    /// </summary>
    public void UpdateTitle(string title)
    {
        Guard.NotNullOrWhiteSpace(title);
        Guard.MaxLength(title, 200);

        var newTitle = title.Trim();
        // Comparing the trimmed value means whitespace-only changes raise no version bump or
        // event.
        if (Title == newTitle) return;

        Title = newTitle;
        IncrementVersion();

        AddDomainEvent(new ChatSessionUpdatedEvent(Id, nameof(Title)));
    }

    /// <summary>
    /// Changes the AI provider for this session.
    /// </summary>
    public void ChangeProvider(AIProvider provider)
    {
        // Setting the same provider again is a no-op with no version bump or event; ChangeMode,
        // Archive and Unarchive follow the same rule.
        if (Provider == provider) return;

        Provider = provider;
        IncrementVersion();

        AddDomainEvent(new ChatSessionProviderChangedEvent(Id, provider));
    }

    /// <summary>
    /// Changes the chat mode for this session.
    /// </summary>
    public void ChangeMode(ChatMode mode)
    {
        if (Mode == mode) return;

        Mode = mode;
        IncrementVersion();

        AddDomainEvent(new ChatSessionModeChangedEvent(Id, mode));
    }

    /// <summary>
    /// Archives this chat session.
    /// </summary>
    public void Archive()
    {
        if (IsArchived) return;

        IsArchived = true;
        IncrementVersion();

        AddDomainEvent(new ChatSessionArchivedEvent(Id));
    }

    /// <summary>
    /// Unarchives this chat session.
    /// </summary>
    public void Unarchive()
    {
        if (!IsArchived) return;

        IsArchived = false;
        IncrementVersion();

        AddDomainEvent(new ChatSessionUnarchivedEvent(Id));
    }

    /// <summary>
    /// Clears all messages from this session.
    /// </summary>
    public void ClearMessages()
    {
        // Always bumps the version and raises an event, even when there were no messages;
        // LastMessageAt is left unchanged.
        _messages.Clear();
        IncrementVersion();

        AddDomainEvent(new ChatSessionClearedEvent(Id));
    }

    /// <summary>
    /// Generates a title from the first user message.
    /// </summary>
    public void GenerateTitleFromFirstMessage()
    {
        var firstUserMessage = _messages.FirstOrDefault(m => m.Role == MessageRole.User);
        if (firstUserMessage is null) return;

        var content = firstUserMessage.Content;
        // Long content is cut to 47 characters plus an ellipsis, e.g. 80 characters become 50.
        var title = content.Length <= 50
            ? content
            : content[..47] + "...";

        // Clean up the title
        title = title.Replace("\r", "").Replace("\n", " ").Trim();

        UpdateTitle(title);
    }
}
