/*
 * Stores and queries transfer links through Entity Framework Core. Each link pairs an outgoing
 * transaction and account with an incoming transaction and account, and carries a status, an
 * optional confidence score and creation and confirmation times. Every member works on the one
 * injected DbContext. The add, update and delete methods only stage changes in its change tracker,
 * so the caller must save the context for them to take effect. The read methods filter by status,
 * account or date, and sort newest or highest-scored first.
 */
using Microsoft.EntityFrameworkCore;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Banking;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Infrastructure.Data.Repositories;

public class TransferLinkRepository : ITransferLinkRepository
{
    private readonly RenlaRaDbContext _context;

    public TransferLinkRepository(RenlaRaDbContext context)
    {
        // Fails fast on a null context, so no later query can hit a null reference.
        _context = context ?? throw new ArgumentNullException(nameof(context));
    }

    public async Task<TransferLink?> GetByIdAsync(TransferLinkId id, CancellationToken ct = default)
    {
        return await _context.TransferLinks
            .FirstOrDefaultAsync(l => l.Id == id, ct);
    }

    public async Task<IEnumerable<TransferLink>> GetAllAsync(CancellationToken ct = default)
    {
        return await _context.TransferLinks
            .OrderByDescending(l => l.CreatedAt)
            .ToListAsync(ct);
    }

    public async Task AddAsync(TransferLink entity, CancellationToken ct = default)
    {
        // Only marks the entity as Added; no row is written until the context is saved.
        await _context.TransferLinks.AddAsync(entity, ct);
    }

    public async Task AddRangeAsync(IEnumerable<TransferLink> entities, CancellationToken ct = default)
    {
        await _context.TransferLinks.AddRangeAsync(entities, ct);
    }

    public Task UpdateAsync(TransferLink entity, CancellationToken ct = default)
    {
        // Marks the whole entity Modified in the tracker and completes synchronously, so the token
        // is not consulted.
        _context.TransferLinks.Update(entity);
        return Task.CompletedTask;
    }

    public Task DeleteAsync(TransferLink entity, CancellationToken ct = default)
    {
        // Marks the entity for deletion; the row is removed only when the context is saved.
        _context.TransferLinks.Remove(entity);
        return Task.CompletedTask;
    }

    public async Task<TransferLink?> GetByTransactionIdAsync(TransactionId transactionId, CancellationToken ct = default)
    {
        // Matches the transaction on either side of the link, whatever the link's status.
        return await _context.TransferLinks
            .FirstOrDefaultAsync(l => l.OutgoingTransactionId == transactionId || l.IncomingTransactionId == transactionId, ct);
    }


    public async Task<IEnumerable<TransferLink>> GetByAccountAsync(AccountId accountId, CancellationToken ct = default)
    {
        return await _context.TransferLinks
            .Where(l => l.OutgoingAccountId == accountId || l.IncomingAccountId == accountId)
            .OrderByDescending(l => l.CreatedAt)
            .ToListAsync(ct);
    }

    public async Task<IEnumerable<TransferLink>> GetConfirmedAsync(CancellationToken ct = default)
    {
        return await _context.TransferLinks
            .Where(l => l.TransferStatus == TransferStatus.Confirmed)
            .OrderByDescending(l => l.ConfirmedAt)
            .ToListAsync(ct);
    }

    public async Task<IEnumerable<TransferLink>> GetConfirmedAsync(AccountId accountId, CancellationToken ct = default)
    {
        var query = _context.TransferLinks
            .Where(l => l.TransferStatus == TransferStatus.Confirmed);

        // When accountId is null, the account filter is skipped and every confirmed link is
        // returned.
        if (accountId != null)
        {
            var acctId = accountId;
            query = query.Where(l => l.OutgoingAccountId == acctId || l.IncomingAccountId == acctId);
        }

        return await query
            .OrderByDescending(l => l.ConfirmedAt)
            .ToListAsync(ct);
    }

    public async Task<IEnumerable<TransferLink>> GetPendingAsync(CancellationToken ct = default)
    {
        // A null ConfidenceScore sorts as 0. Links with equal scores fall back to newest CreatedAt
        // first.
        return await _context.TransferLinks
            .Where(l => l.TransferStatus == TransferStatus.Pending)
            .OrderByDescending(l => (l.ConfidenceScore ?? 0))
            .ThenByDescending(l => l.CreatedAt)
            .ToListAsync(ct);
    }

    public async Task<IEnumerable<TransferLink>> GetPendingAsync(AccountId accountId, CancellationToken ct = default)
    {
        var query = _context.TransferLinks
            .Where(l => l.TransferStatus == TransferStatus.Pending);

        // Same rule as GetConfirmedAsync: a null account leaves the status filter alone.
        if (accountId != null)
        {
            var acctId = accountId;
            query = query.Where(l => l.OutgoingAccountId == acctId || l.IncomingAccountId == acctId);
        }

        return await query
            .OrderByDescending(l => (l.ConfidenceScore ?? 0))
            .ThenByDescending(l => l.CreatedAt)
            .ToListAsync(ct);
    }

    /// <summary>
    /// Only pending links whose score is at least minConfidence qualify. With the default, a score
    /// of 90 passes and 89 does not. A null score counts as 0, so it is excluded unless the
    /// threshold is 0 or below.
    /// </summary>
    public async Task<IEnumerable<TransferLink>> GetAutoConfirmCandidatesAsync(int minConfidence = 90, CancellationToken ct = default)
    {
        return await _context.TransferLinks
            .Where(l => l.TransferStatus == TransferStatus.Pending && (l.ConfidenceScore ?? 0) >= minConfidence)
            .OrderByDescending(l => (l.ConfidenceScore ?? 0))
            .ToListAsync(ct);
    }

    public async Task<IReadOnlySet<TransactionId>> GetLinkedTransactionIdsAsync(CancellationToken ct = default)
    {
        // Rozdzielone dwa mniejsze zapytania (Lista vs Lista) eliminuje narzut OPENJSON na SQL Serverze
        var outgoingIds = await _context.TransferLinks
            .Where(l => l.TransferStatus == TransferStatus.Confirmed)
            .Select(l => l.OutgoingTransactionId)
            .ToListAsync(ct);

        // Only Confirmed links contribute ids here, unlike IsTransactionLinkedAsync.
        var incomingIds = await _context.TransferLinks
            .Where(l => l.TransferStatus == TransferStatus.Confirmed)
            .Select(l => l.IncomingTransactionId)
            .ToListAsync(ct);

        // The HashSet merges both lists, so a transaction that is outgoing in one link and
        // incoming in another appears once. With no confirmed links, the result is an empty set.
        var linkedIds = new HashSet<TransactionId>(outgoingIds);
        foreach (var id in incomingIds)
        {
            linkedIds.Add(id);
        }
        
        return linkedIds;
    }

    public async Task<IEnumerable<TransferLink>> GetConfirmedByAccountPairAsync(
        AccountId outgoingAccountId,
        AccountId incomingAccountId,
        CancellationToken ct = default)
    {
        return await _context.TransferLinks
            .Where(l => l.TransferStatus == TransferStatus.Confirmed &&
                        l.OutgoingAccountId == outgoingAccountId &&
                        l.IncomingAccountId == incomingAccountId)
            .OrderByDescending(l => l.ConfirmedAt)
            .ToListAsync(ct);
    }

    public async Task<bool> IsTransactionLinkedAsync(TransactionId transactionId, CancellationToken ct = default)
    {
        // Any status other than Rejected counts, so a pending link already marks the transaction
        // as linked.
        return await _context.TransferLinks
            .AnyAsync(l => (l.OutgoingTransactionId == transactionId ||
                            l.IncomingTransactionId == transactionId) && l.TransferStatus != TransferStatus.Rejected, ct);
    }

    public async Task<IEnumerable<TransferLink>> GetByDateRangeAsync(DateOnly startDate, DateOnly endDate, CancellationToken ct = default)
    {
        // Start is midnight and end is TimeOnly.MaxValue, so both days are included in full.
        // Passing the same date twice covers that whole day.
        var startDateTime = startDate.ToDateTime(TimeOnly.MinValue);
        var endDateTime = endDate.ToDateTime(TimeOnly.MaxValue);
        
        return await _context.TransferLinks
            .Where(l => l.CreatedAt >= startDateTime && l.CreatedAt <= endDateTime)
            .OrderByDescending(l => l.CreatedAt)
            .ToListAsync(ct);
    }

    public async Task<IEnumerable<TransferLink>> GetPendingByAccountsAsync(
        IEnumerable<AccountId> accountIds,
        CancellationToken ct = default)
    {
        // Materializing into a set removes duplicate ids before the query is built. An empty
        // collection matches no links, so the result is empty.
        var accountIdSet = accountIds.ToHashSet();

        return await _context.TransferLinks
            .Where(l => l.TransferStatus == TransferStatus.Pending)
            .Where(l => accountIdSet.Contains(l.OutgoingAccountId) || accountIdSet.Contains(l.IncomingAccountId))
            .OrderByDescending(l => (l.ConfidenceScore ?? 0))
            .ThenByDescending(l => l.CreatedAt)
            .ToListAsync(ct);
    }

    public async Task<IReadOnlySet<TransactionId>> GetConfirmedTransactionIdsByAccountsAsync(
        IEnumerable<AccountId>? accountIds = null,
        CancellationToken ct = default)
    {
        var query = _context.TransferLinks
            .Where(l => l.TransferStatus == TransferStatus.Confirmed);

        // Null means no account restriction. An empty collection is different: it matches nothing
        // and yields an empty set.
        if (accountIds is not null)
        {
            var accountIdSet = accountIds.ToHashSet();
            query = query.Where(l => accountIdSet.Contains(l.OutgoingAccountId) || accountIdSet.Contains(l.IncomingAccountId));
        }

        // The same filtered query runs twice, once for each transaction column, and the two id
        // lists are unioned below.
        var outgoingIds = await query.Select(l => l.OutgoingTransactionId).ToListAsync(ct);
        var incomingIds = await query.Select(l => l.IncomingTransactionId).ToListAsync(ct);

        var linkedIds = new HashSet<TransactionId>(outgoingIds);
        foreach (var id in incomingIds)
        {
            linkedIds.Add(id);
        }
        
        return linkedIds;
    }
}
