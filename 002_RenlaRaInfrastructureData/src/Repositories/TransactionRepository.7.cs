/*
 * Reads transactions from `_context` for one account, one category, an internal id or a bank-side
 * external id. "Active" means any status other than Draft or Void. The account queries load each
 * transaction's Splits and sort newest date first, breaking ties by CreatedAt. The filtered
 * account overload narrows the query through `ApplyServerSideFilters` before sorting and limiting.
 */
using Microsoft.EntityFrameworkCore;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Banking;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Infrastructure.Data.Repositories;

public partial class TransactionRepository : ITransactionRepository
{
    public async Task<IReadOnlyList<Transaction>> GetByAccountIdAsync(AccountId accountId, bool activeOnly = false, CancellationToken cancellationToken = default)
    {
        var query = _context.Transactions
            .Include(t => t.Splits)
            .Where(t => t.AccountId == accountId);

        if (activeOnly)
            query = query.Where(t => t.Status != TransactionStatus.Draft && t.Status != TransactionStatus.Void);

        // The CreatedAt tiebreak keeps same-date transactions in a fixed order, newest created
        // first.
        return await query.OrderByDescending(t => t.Date).ThenByDescending(t => t.CreatedAt).ToListAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<Transaction>> GetByAccountIdAsync(
        AccountId accountId,
        DateOnly? startDate,
        DateOnly? endDate,
        bool? uncategorizedOnly,
        bool? hasAISuggestion,
        bool? incomeOnly,
        bool? expenseOnly,
        decimal? minAmount,
        decimal? maxAmount,
        string? categoryMethod,
        TransactionStatus? status,
        bool activeOnly,
        int limit,
        CancellationToken cancellationToken = default)
    {
        var query = _context.Transactions
            .Include(t => t.Splits)
            .Where(t => t.AccountId == accountId);

        // Apply filters on server
        query = ApplyServerSideFilters(query, startDate, endDate, uncategorizedOnly, hasAISuggestion,
            incomeOnly, expenseOnly, minAmount, maxAmount, categoryMethod, status, activeOnly);

        // Take runs after filtering and sorting, so a limit of 50 yields the 50 newest matching
        // rows, not 50 rows filtered afterwards.
        return await query
            .OrderByDescending(t => t.Date)
            .ThenByDescending(t => t.CreatedAt)
            .Take(limit)
            .ToListAsync(cancellationToken);
    }

    public async Task<Transaction?> GetByIdAsync(TransactionId id, CancellationToken cancellationToken = default)
    {
        // Unlike the account queries, this does not include Splits, so they are not loaded by this
        // query.
        return await _context.Transactions.FirstOrDefaultAsync(t => t.Id == id, cancellationToken);
    }

    public async Task<Transaction?> GetByExternalIdAsync(LinkedBankAccountId linkedAccountId, string externalId, CancellationToken cancellationToken = default)
    {
        // Both keys must match, so the same external id under a different linked account returns
        // null.
        return await _context.Transactions.FirstOrDefaultAsync(
            t => t.LinkedAccountId == linkedAccountId && t.ExternalTransactionId == externalId,
            cancellationToken);
    }

    public async Task<IReadOnlyList<Transaction>> GetByCategoryIdAsync(CategoryId categoryId, DateOnly? startDate = null, DateOnly? endDate = null, bool activeOnly = false, CancellationToken cancellationToken = default)
    {
        var query = _context.Transactions
            .Where(t => t.CategoryId == categoryId);

        if (activeOnly)
            query = query.Where(t => t.Status != TransactionStatus.Draft && t.Status != TransactionStatus.Void);

        // Both date bounds are inclusive, so a start and end of the same day return that day's
        // transactions.
        if (startDate.HasValue)
            query = query.Where(t => t.Date >= startDate.Value);

        if (endDate.HasValue)
            query = query.Where(t => t.Date <= endDate.Value);

        // Rows are sorted by Date only, so the order within one day is not fixed.
        return await query.OrderByDescending(t => t.Date).ToListAsync(cancellationToken);
    }
}
