namespace RenlaRa.Domain.Chat;

/// <summary>
/// Repository interface for ChatSession aggregate.
/// Manages AI chat conversations and their message history.
/// </summary>
public interface IChatSessionRepository
{
    /// <summary>
    /// Gets a chat session by its ID (without messages).
    /// </summary>
    /// <param name="id">The chat session ID.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The chat session or null if not found.</returns>
    Task<ChatSession?> GetByIdAsync(ChatSessionId id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets a chat session with its complete message history.
    /// </summary>
    /// <param name="id">The chat session ID.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The chat session with messages or null if not found.</returns>
    Task<ChatSession?> GetByIdWithMessagesAsync(ChatSessionId id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets all chat sessions ordered by creation date (newest first).
    /// </summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>List of all chat sessions.</returns>
    Task<IReadOnlyList<ChatSession>> GetAllAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets only active (non-archived) chat sessions.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>List of active chat sessions.</returns>
    Task<IReadOnlyList<ChatSession>> GetActiveAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets only archived chat sessions.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>List of archived chat sessions.</returns>
    Task<IReadOnlyList<ChatSession>> GetArchivedAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets a limited number of recent chat sessions.
    /// </summary>
    /// <param name="count">Number of sessions to return.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>List of recent chat sessions.</returns>
    Task<IReadOnlyList<ChatSession>> GetRecentAsync(int count = 10, CancellationToken cancellationToken = default);

    /// <summary>
    /// Searches chat sessions by title or message content.
    /// </summary>
    /// <param name="searchTerm">Search term.</param>
    /// <param name="includeArchived">Whether to include archived sessions.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>List of matching chat sessions.</returns>
    Task<IReadOnlyList<ChatSession>> SearchAsync(
        string searchTerm,
        bool includeArchived = false,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets chat sessions that use a specific AI provider.
    /// </summary>
    /// <param name="provider">The AI provider to filter by.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>List of chat sessions using the specified provider.</returns>
    Task<IReadOnlyList<ChatSession>> GetByProviderAsync(AIProvider provider, CancellationToken cancellationToken = default);

    /// <summary>
    /// Adds a new chat session.
    /// </summary>
    /// <param name="session">The chat session to add.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    Task AddAsync(ChatSession session, CancellationToken cancellationToken = default);

    /// <summary>
    /// Updates an existing chat session.
    /// </summary>
    /// <param name="session">The chat session to update.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    Task UpdateAsync(ChatSession session, CancellationToken cancellationToken = default);

    /// <summary>
    /// Deletes a chat session.
    /// </summary>
    /// <param name="session">The chat session to delete.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    Task DeleteAsync(ChatSession session, CancellationToken cancellationToken = default);

    /// <summary>
    /// Checks if a chat session exists.
    /// </summary>
    /// <param name="id">The chat session ID.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>True if exists.</returns>
    Task<bool> ExistsAsync(ChatSessionId id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the count of active chat sessions.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Count of active chat sessions.</returns>
    Task<int> GetActiveCountAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the total count of all chat sessions (active and archived).
    /// </summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Total number of chat sessions.</returns>
    Task<int> GetTotalCountAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets chat sessions for dropdown display with basic information.
    /// </summary>
    /// <param name="activeOnly">Whether to include only active sessions.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>List of chat session lookup items.</returns>
    Task<IReadOnlyList<(ChatSessionId Id, string Title, DateTime CreatedAt)>> GetLookupAsync(
        bool activeOnly = true,
        CancellationToken cancellationToken = default);
}
