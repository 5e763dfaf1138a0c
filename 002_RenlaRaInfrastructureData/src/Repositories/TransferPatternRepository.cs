/*
 * Reads and stages changes to TransferPattern rows through one shared RenlaRaDbContext, mostly as
 * active-only queries ordered by ConfirmationCount, highest first. Add, update, delete and
 * deactivate only change what the context tracks, and nothing here calls SaveChanges, so the
 * caller must save the context afterwards for those changes to reach the database. Payee lookups
 * lowercase and trim the input before comparing.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Banking;

namespace RenlaRa.Infrastructure.Data.Repositories;

/// <summary>
/// Repository implementation for TransferPattern
/// </summary>
public class TransferPatternRepository : ITransferPatternRepository
{
    private readonly RenlaRaDbContext _context;

    public TransferPatternRepository(RenlaRaDbContext context)
    {
        // A null context fails at construction instead of on the first query.
        _context = context ?? throw new ArgumentNullException(nameof(context));
    }

    public async Task<TransferPattern?> GetByIdAsync(TransferPatternId id, CancellationToken ct = default)
    {
        return await _context.TransferPatterns
            .FirstOrDefaultAsync(p => p.Id == id, ct);
    }

    public async Task<IEnumerable<TransferPattern>> GetAllAsync(CancellationToken ct = default)
    {
        // Inactive patterns are included here, unlike GetActiveAsync.
        return await _context.TransferPatterns
            .OrderByDescending(p => p.ConfirmationCount)
            .ToListAsync(ct);
    }

    public async Task<IEnumerable<TransferPattern>> GetActiveAsync(CancellationToken ct = default)
    {
        return await _context.TransferPatterns
            .Where(p => p.IsActive)
            .OrderByDescending(p => p.ConfirmationCount)
            .ToListAsync(ct);
    }

    public async Task<bool> HasAnyActiveAsync(CancellationToken ct = default)
    {
        return await _context.TransferPatterns
            .AnyAsync(p => p.IsActive, ct);
    }

    public async Task AddAsync(TransferPattern entity, CancellationToken ct = default)
    {
        // Only begins tracking the entity as Added; the row is inserted when the context is saved.
        await _context.TransferPatterns.AddAsync(entity, ct);
    }

    public Task UpdateAsync(TransferPattern entity, CancellationToken ct = default)
    {
        // Marks the entity and its reachable graph as modified, so a later save writes all its
        // columns, not only changed ones.
        _context.TransferPatterns.Update(entity);
        return Task.CompletedTask;
    }

    public Task DeleteAsync(TransferPattern entity, CancellationToken ct = default)
    {
        _context.TransferPatterns.Remove(entity);
        return Task.CompletedTask;
    }

    // ITransferPatternRepository specific methods

    public async Task<TransferPattern?> FindPatternAsync(
        AccountId outgoingAccountId,
        AccountId incomingAccountId,
        string normalizedPayeePattern,
        CancellationToken ct = default)
    {
        // A null argument throws here. Only the input is normalized, so "  ACME Corp " becomes
        // "acme corp" and matches only a stored value that is exactly "acme corp".
        var normalizedLower = normalizedPayeePattern.ToLowerInvariant().Trim();

        return await _context.TransferPatterns
            .FirstOrDefaultAsync(p =>
                p.OutgoingAccountId == outgoingAccountId &&
                p.IncomingAccountId == incomingAccountId &&
                p.NormalizedPayeePattern == normalizedLower,
                ct);
    }

    public async Task<IEnumerable<TransferPattern>> GetByOutgoingAccountAsync(
        AccountId outgoingAccountId,
        CancellationToken ct = default)
    {
        return await _context.TransferPatterns
            .Where(p => p.IsActive && p.OutgoingAccountId == outgoingAccountId)
            .OrderByDescending(p => p.ConfirmationCount)
            .ToListAsync(ct);
    }

    public async Task<IEnumerable<TransferPattern>> FindMatchingPatternsAsync(
        AccountId outgoingAccountId,
        string normalizedPayee,
        CancellationToken ct = default)
    {
        // Wildcard rules live in MatchesPayee, which the database cannot run. So every active
        // pattern for the account is loaded and then filtered in memory, keeping the
        // ConfirmationCount order.
        var payeeLower = normalizedPayee.ToLowerInvariant().Trim();
        
        // Get all active patterns for this account, then filter in memory for wildcard matching
        var patterns = await _context.TransferPatterns
            .Where(p => p.IsActive && p.OutgoingAccountId == outgoingAccountId)
            .OrderByDescending(p => p.ConfirmationCount)
            .ToListAsync(ct);

        // Filter patterns that match the pattern wildcard
        return patterns.Where(p => p.MatchesPayee(payeeLower)).ToList();
    }

    public async Task<IEnumerable<TransferPattern>> GetMostUsedPatternsAsync(
        int limit = 20,
        CancellationToken ct = default)
    {
        // Ordering before Take makes the limit keep the most-confirmed patterns; a limit of 0
        // yields an empty list.
        return await _context.TransferPatterns
            .Where(p => p.IsActive)
            .OrderByDescending(p => p.ConfirmationCount)
            .Take(limit)
            .ToListAsync(ct);
    }

    public async Task<IEnumerable<TransferPattern>> GetStalePatternsAsync(
        CancellationToken ct = default)
    {
        // The cutoff is six months before the current UTC time.
        var staleDate = DateTime.UtcNow.AddMonths(-6);

        // A pattern that was never used falls back to CreatedAt. For example, one created seven
        // months ago with no LastUsedAt counts as stale, and the oldest activity is listed first.
        return await _context.TransferPatterns
            .Where(p => p.IsActive && (p.LastUsedAt ?? p.CreatedAt) < staleDate)
            .OrderBy(p => p.LastUsedAt ?? p.CreatedAt)
            .ToListAsync(ct);
    }

    public async Task DeactivateByAccountAsync(AccountId accountId, CancellationToken ct = default)
    {
        // Matches either side of the transfer and includes already inactive patterns.
        var patterns = await _context.TransferPatterns
            .Where(p => p.OutgoingAccountId == accountId || p.IncomingAccountId == accountId)
            .ToListAsync(ct);

        foreach (var pattern in patterns)
        {
            // Deactivate changes tracked entities in memory; the change persists only when the
            // context is saved.
            pattern.Deactivate();
        }
    }
}
