/*
 * Reads and stages changes to ChatSession entities through an EF Core DbContext. Every list query
 * sorts sessions newest-first by LastMessageAt, and only the archived flag, a title term or the
 * provider decide what is included. Add, Update and Delete only change the context's tracking
 * state and never call SaveChanges, so they reach the database only when the same context is
 * saved.
 */
using Microsoft.EntityFrameworkCore;
using RenlaRa.Domain.Chat;

namespace RenlaRa.Infrastructure.Data.Repositories;

public class ChatSessionRepository : IChatSessionRepository
{
    private readonly RenlaRaDbContext _context;

    public ChatSessionRepository(RenlaRaDbContext context)
    {
        _context = context;
    }

    /// <summary>
    /// Does not include Messages; use GetByIdWithMessagesAsync when the messages are needed.
    /// </summary>
    public async Task<ChatSession?> GetByIdAsync(ChatSessionId id, CancellationToken cancellationToken = default)
    {
        return await _context.ChatSessions
            .FirstOrDefaultAsync(s => s.Id == id, cancellationToken);
    }

    public async Task<ChatSession?> GetByIdWithMessagesAsync(ChatSessionId id, CancellationToken cancellationToken = default)
    {
        // The filtered Include loads the session's messages sorted by OrderIndex, so callers get
        // them in conversation order.
        return await _context.ChatSessions
            .Include(s => s.Messages.OrderBy(m => m.OrderIndex))
            .FirstOrDefaultAsync(s => s.Id == id, cancellationToken);
    }

    /// <summary>
    /// Includes archived sessions as well as active ones.
    /// </summary>
    public async Task<IReadOnlyList<ChatSession>> GetAllAsync(CancellationToken cancellationToken = default)
    {
        return await _context.ChatSessions
            .OrderByDescending(s => s.LastMessageAt)
            .ToListAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<ChatSession>> GetActiveAsync(CancellationToken cancellationToken = default)
    {
        return await _context.ChatSessions
            .Where(s => !s.IsArchived)
            .OrderByDescending(s => s.LastMessageAt)
            .ToListAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<ChatSession>> GetArchivedAsync(CancellationToken cancellationToken = default)
    {
        return await _context.ChatSessions
            .Where(s => s.IsArchived)
            .OrderByDescending(s => s.LastMessageAt)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Excludes archived sessions; Take(count) caps the result, so a count of 0 returns an empty
    /// list.
    /// </summary>
    public async Task<IReadOnlyList<ChatSession>> GetRecentAsync(int count = 10, CancellationToken cancellationToken = default)
    {
        return await _context.ChatSessions
            .Where(s => !s.IsArchived)
            .OrderByDescending(s => s.LastMessageAt)
            .Take(count)
            .ToListAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<ChatSession>> SearchAsync(string searchTerm, bool includeArchived = false, CancellationToken cancellationToken = default)
    {
        // Lowercasing both the term and the title gives a case-insensitive substring match; a null
        // searchTerm throws here before any query runs.
        var normalizedSearch = searchTerm.ToLower().Trim();
        
        var query = _context.ChatSessions.AsQueryable();

        // Archived sessions are filtered out unless the caller opts in.
        if (!includeArchived)
        {
            query = query.Where(s => !s.IsArchived);
        }

        return await query
            .Where(s => s.Title.ToLower().Contains(normalizedSearch))
            .OrderByDescending(s => s.LastMessageAt)
            .ToListAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<ChatSession>> GetByProviderAsync(AIProvider provider, CancellationToken cancellationToken = default)
    {
        // Archived sessions are not filtered out here.
        return await _context.ChatSessions
            .Where(s => s.Provider == provider)
            .OrderByDescending(s => s.LastMessageAt)
            .ToListAsync(cancellationToken);
    }

    public async Task AddAsync(ChatSession session, CancellationToken cancellationToken = default)
    {
        await _context.ChatSessions.AddAsync(session, cancellationToken);
    }

    public Task UpdateAsync(ChatSession session, CancellationToken cancellationToken = default)
    {
        // Update marks the session and the entities reachable from it as Modified; nothing is
        // awaited, so it returns a completed task.
        _context.ChatSessions.Update(session);
        return Task.CompletedTask;
    }

    public Task DeleteAsync(ChatSession session, CancellationToken cancellationToken = default)
    {
        // Remove only marks the session as Deleted; the row stays until the context is saved.
        _context.ChatSessions.Remove(session);
        return Task.CompletedTask;
    }

    public async Task<bool> ExistsAsync(ChatSessionId id, CancellationToken cancellationToken = default)
    {
        // AnyAsync asks only whether a row exists, without loading the entity.
        return await _context.ChatSessions.AnyAsync(s => s.Id == id, cancellationToken);
    }

    public async Task<int> GetActiveCountAsync(CancellationToken cancellationToken = default)
    {
        return await _context.ChatSessions.CountAsync(s => !s.IsArchived, cancellationToken);
    }

    public async Task<int> GetTotalCountAsync(CancellationToken cancellationToken = default)
    {
        return await _context.ChatSessions.CountAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<(ChatSessionId Id, string Title, DateTime CreatedAt)>> GetLookupAsync(bool activeOnly = true, CancellationToken cancellationToken = default)
    {
        var query = _context.ChatSessions.AsQueryable();

        if (activeOnly)
        {
            query = query.Where(s => !s.IsArchived);
        }

        // Projects to three columns so whole sessions are not loaded.
        return await query
            .OrderByDescending(s => s.LastMessageAt)
            .Select(s => new ValueTuple<ChatSessionId, string, DateTime>(s.Id, s.Title, s.CreatedAt))
            .ToListAsync(cancellationToken);
    }
}
