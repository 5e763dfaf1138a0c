/*
 * Reads transactions from the EF Core context for listing, counting, lookup by id, and date or
 * account ranges. Each list method builds an IQueryable, may drop Excluded and Void rows, orders
 * by Date descending, and runs once with ToListAsync, so filtering, ordering and limits happen in
 * the database. Splits are loaded only where Include is called. The two filtered methods pass
 * their optional criteria to ApplyServerSideFilters before ordering and limiting.
 */
using Microsoft.EntityFrameworkCore;
using RenlaRa.Domain.Transactions;
using RenlaRa.Domain.Accounts;

namespace RenlaRa.Infrastructure.Data.Repositories;

public partial class TransactionRepository : ITransactionRepository
{
    /// <summary>
    /// Every query runs through this one context, so the repository shares its lifetime.
    /// </summary>
    private readonly RenlaRaDbContext _context;

    public TransactionRepository(RenlaRaDbContext context)
    {
        // A null context fails here at construction rather than at the first query.
        _context = context ?? throw new ArgumentNullException(nameof(context));
    }

    /// <summary>
    /// Returns at most limit rows. When two rows have the same Date, the one with the later
    /// CreatedAt comes first. With 1500 active rows and the default limit, the 1000 most recent are
    /// returned.
    /// </summary>
    public async Task<IReadOnlyList<Transaction>> GetAllAsync(
        int limit = 1000,
        bool activeOnly = true,
        CancellationToken cancellationToken = default)
    {
        IQueryable<Transaction> query = _context.Transactions
            .Include(t => t.Splits);

        // Active means any status other than Excluded or Void; the same rule appears in every query
        // here and should be changed in all of them together.
        if (activeOnly)
            query = query.Where(t => t.Status != TransactionStatus.Excluded && t.Status != TransactionStatus.Void);

        // Take runs after the ordering, so it keeps the newest rows rather than arbitrary ones.
        return await query
            .OrderByDescending(t => t.Date)
            .ThenByDescending(t => t.CreatedAt)
            .Take(limit)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Counts without any limit, so the result can exceed the number of rows GetAllAsync returns.
    /// </summary>
    public async Task<int> GetTotalCountAsync(
        bool activeOnly = true,
        CancellationToken cancellationToken = default)
    {
        // AsQueryable types the variable as IQueryable so that the Where result below can be
        // assigned back to it.
        var query = _context.Transactions.AsQueryable();
        if (activeOnly)
            query = query.Where(t => t.Status != TransactionStatus.Excluded && t.Status != TransactionStatus.Void);
        return await query.CountAsync(cancellationToken);
    }

    /// <summary>
    /// Splits are not included here; use GetByIdWithSplitsAsync when they are needed. Returns null
    /// when no row matches.
    /// </summary>
    public async Task<Transaction?> GetByIdAsync(
        TransactionId id,
        CancellationToken cancellationToken = default)
    {
        return await _context.Transactions
            .FirstOrDefaultAsync(t => t.Id == id, cancellationToken);
    }

    public async Task<Transaction?> GetByIdWithSplitsAsync(
        TransactionId id,
        CancellationToken cancellationToken = default)
    {
        return await _context.Transactions
            .Include(t => t.Splits)
            .FirstOrDefaultAsync(t => t.Id == id, cancellationToken);
    }

    /// <summary>
    /// Both bounds are inclusive: equal dates select one day, and a start after the end gives an
    /// empty list. Splits are not loaded, and rows on the same day have no CreatedAt tie-break.
    /// </summary>
    public async Task<IReadOnlyList<Transaction>> GetByDateRangeAsync(
        DateOnly startDate,
        DateOnly endDate,
        bool activeOnly = true,
        CancellationToken cancellationToken = default)
    {
        IQueryable<Transaction> query = _context.Transactions
            .Where(t => t.Date >= startDate && t.Date <= endDate);

        if (activeOnly)
            query = query.Where(t => t.Status != TransactionStatus.Excluded && t.Status != TransactionStatus.Void);

        return await query
            .OrderByDescending(t => t.Date)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Same inclusive range as GetByDateRangeAsync, narrowed to one account and with Splits loaded.
    /// </summary>
    public async Task<IReadOnlyList<Transaction>> GetByAccountAndDateRangeAsync(
        AccountId accountId,
        DateOnly startDate,
        DateOnly endDate,
        bool activeOnly = true,
        CancellationToken cancellationToken = default)
    {
        IQueryable<Transaction> query = _context.Transactions
            .Include(t => t.Splits)
            .Where(t => t.AccountId == accountId && t.Date >= startDate && t.Date <= endDate);

        if (activeOnly)
            query = query.Where(t => t.Status != TransactionStatus.Excluded && t.Status != TransactionStatus.Void);

        return await query
            .OrderByDescending(t => t.Date)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Null criteria are handed to ApplyServerSideFilters unchanged. The default limit of
    /// int.MaxValue leaves the result uncapped.
    /// </summary>
    public async Task<IReadOnlyList<Transaction>> GetByAccountFilteredAsync(
        AccountId accountId,
        DateOnly? startDate = null,
        DateOnly? endDate = null,
        bool? uncategorizedOnly = null,
        bool? hasAISuggestion = null,
        bool? incomeOnly = null,
        bool? expenseOnly = null,
        decimal? minAmount = null,
        decimal? maxAmount = null,
        string? categoryMethod = null,
        TransactionStatus? status = null,
        bool activeOnly = true,
        int limit = int.MaxValue,
        CancellationToken cancellationToken = default)
    {
        // The account restriction is applied before the shared filters, so they only narrow this
        // account's rows.
        IQueryable<Transaction> query = _context.Transactions
            .Include(t => t.Splits)
            .Where(t => t.AccountId == accountId);

        query = ApplyServerSideFilters(
            query,
            startDate, endDate, uncategorizedOnly, hasAISuggestion,
            incomeOnly, expenseOnly, minAmount, maxAmount, categoryMethod, status, activeOnly);

        // Uses the same newest-first order as GetAllAsync, so the limit keeps the most recent
        // rows.
        return await query
            .OrderByDescending(t => t.Date)
            .ThenByDescending(t => t.CreatedAt)
            .Take(limit)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Does the same as GetByAccountFilteredAsync across all accounts.
    /// </summary>
    public async Task<IReadOnlyList<Transaction>> GetAllFilteredAsync(
        DateOnly? startDate = null,
        DateOnly? endDate = null,
        bool? uncategorizedOnly = null,
        bool? hasAISuggestion = null,
        bool? incomeOnly = null,
        bool? expenseOnly = null,
        decimal? minAmount = null,
        decimal? maxAmount = null,
        string? categoryMethod = null,
        TransactionStatus? status = null,
        bool activeOnly = true,
        int limit = int.MaxValue,
        CancellationToken cancellationToken = default)
    {
        var query = ApplyServerSideFilters(
            _context.Transactions.Include(t => t.Splits).AsQueryable(),
            startDate, endDate, uncategorizedOnly, hasAISuggestion,
            incomeOnly, expenseOnly, minAmount, maxAmount, categoryMethod, status, activeOnly);

        return await query
            .OrderByDescending(t => t.Date)
            .ThenByDescending(t => t.CreatedAt)
            .Take(limit)
            .ToListAsync(cancellationToken);
    }
}
