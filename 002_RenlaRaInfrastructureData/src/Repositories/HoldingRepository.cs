/*
 * Reads and writes Holding rows through one RenlaRaDbContext, and most reads eager-load each
 * holding's Security so that symbol ordering, price checks and type grouping can use it. Most list
 * queries drop holdings whose Shares is not above zero unless includeZeroShares is set, and return
 * results sorted by security symbol. AddAsync, UpdateAsync and DeleteAsync only stage changes in
 * the context, so the caller must save the context for them to reach the database. The two bulk
 * delete methods instead run straight against the database. Totals and per-type summaries load the
 * matching rows and then add them up in memory.
 */
using Microsoft.EntityFrameworkCore;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Infrastructure.Data.Repositories;

/// <summary>
/// EF Core implementation of IHoldingRepository.
/// </summary>
public class HoldingRepository : IHoldingRepository
{
    /// <summary>
    /// Every staged change lives in this context's change tracker until the context is saved
    /// elsewhere.
    /// </summary>
    private readonly RenlaRaDbContext _context;

    public HoldingRepository(RenlaRaDbContext context)
    {
        _context = context;
    }

    public async Task<Holding?> GetByIdAsync(
        HoldingId id,
        CancellationToken cancellationToken = default)
    {
        return await _context.Holdings
            .Include(h => h.Security)
            .FirstOrDefaultAsync(h => h.Id == id, cancellationToken);
    }

    /// <summary>
    /// This overload can only be called through IRepository. Unlike the public GetAllAsync, it
    /// applies no Shares filter, so zero-share holdings are included.
    /// </summary>
    async Task<IEnumerable<Holding>> IRepository<Holding, HoldingId>.GetAllAsync(
        CancellationToken cancellationToken)
    {
        return await _context.Holdings
            .Include(h => h.Security)
            .OrderBy(h => h.Security.Symbol)
            .ToListAsync(cancellationToken);
    }

    public async Task<Holding?> GetByAccountAndSecurityAsync(
        AccountId accountId,
        SecurityId securityId,
        CancellationToken cancellationToken = default)
    {
        return await _context.Holdings
            .Include(h => h.Security)
            .FirstOrDefaultAsync(
                h => h.AccountId == accountId && h.SecurityId == securityId,
                cancellationToken);
    }

    public async Task<IReadOnlyList<Holding>> GetByAccountAsync(
        AccountId accountId,
        bool includeZeroShares = false,
        CancellationToken cancellationToken = default)
    {
        // The query is built in steps, and each added Where narrows it further, since the
        // conditions combine as AND.
        var query = _context.Holdings
            .Include(h => h.Security)
            .Where(h => h.AccountId == accountId);

        // By default, holdings with zero or negative shares are left out.
        if (!includeZeroShares)
            query = query.Where(h => h.Shares > 0);

        return await query
            .OrderBy(h => h.Security.Symbol)
            .ToListAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<Holding>> GetBySecurityAsync(
        SecurityId securityId,
        CancellationToken cancellationToken = default)
    {
        // There is no includeZeroShares option here, so empty positions are always excluded.
        // Results are ordered by account rather than by symbol.
        return await _context.Holdings
            .Include(h => h.Security)
            .Where(h => h.SecurityId == securityId && h.Shares > 0)
            .OrderBy(h => h.AccountId)
            .ToListAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<Holding>> GetAllAsync(
        bool includeZeroShares = false,
        CancellationToken cancellationToken = default)
    {
        var query = _context.Holdings
            .Include(h => h.Security)
            .AsQueryable();

        if (!includeZeroShares)
            query = query.Where(h => h.Shares > 0);

        return await query
            .OrderBy(h => h.Security.Symbol)
            .ToListAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<Holding>> GetWithSecuritiesAsync(
        AccountId? accountId = null,
        bool includeZeroShares = false,
        CancellationToken cancellationToken = default)
    {
        var query = _context.Holdings
            .Include(h => h.Security)
            .AsQueryable();

        // Passing a null accountId means holdings from all accounts are included.
        if (accountId is not null)
            query = query.Where(h => h.AccountId == accountId);

        if (!includeZeroShares)
            query = query.Where(h => h.Shares > 0);

        return await query
            .OrderBy(h => h.Security.Symbol)
            .ToListAsync(cancellationToken);
    }

    public async Task<bool> ExistsAsync(
        AccountId accountId,
        SecurityId securityId,
        CancellationToken cancellationToken = default)
    {
        // Shares is not checked, so a zero-share row still counts as existing.
        return await _context.Holdings
            .AnyAsync(
                h => h.AccountId == accountId && h.SecurityId == securityId,
                cancellationToken);
    }

    public async Task<(Money? TotalValue, Money CostBasis)> GetTotalPortfolioValueAsync(
        CancellationToken cancellationToken = default)
    {
        // Only positive-share holdings are loaded, and both totals below are computed in memory
        // from these entities.
        var holdings = await _context.Holdings
            .Include(h => h.Security)
            .Where(h => h.Shares > 0)
            .ToListAsync(cancellationToken);

        // With no holdings, the market value comes back as a USD zero rather than null.
        if (holdings.Count == 0)
            return (Money.USD(0), Money.USD(0));

        var totalCostBasis = holdings.Sum(h => h.CostBasis.Amount);

        // Calculate market value only if all holdings have prices
        var allHavePrices = holdings.All(h => h.Security?.LastPrice != null);
        // This stays null if any holding's security has no LastPrice, so a partial sum is never
        // reported. For example, with three holdings where one is unpriced, TotalValue is null
        // while CostBasis still adds up all three.
        decimal? totalMarketValue = null;

        if (allHavePrices)
        {
            // A null CurrentValue adds 0, but that only matters for holdings whose security
            // already has a LastPrice.
            totalMarketValue = holdings.Sum(h => h.CurrentValue?.Amount ?? 0);
        }

        return (
            totalMarketValue.HasValue ? Money.USD(totalMarketValue.Value) : null,
            Money.USD(totalCostBasis)
        );
    }

    /// <summary>
    /// Gets holdings by Plaid account ID.
    /// </summary>
    public async Task<IReadOnlyList<Holding>> GetByPlaidAccountIdAsync(
        string plaidAccountId,
        CancellationToken cancellationToken = default)
    {
        // A blank ID returns an empty list without running a query.
        if (string.IsNullOrWhiteSpace(plaidAccountId))
            return [];

        return await _context.Holdings
            .Include(h => h.Security)
            .Where(h => h.PlaidAccountId == plaidAccountId)
            .OrderBy(h => h.Security.Symbol)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Deletes all holdings for an account (for re-syncing).
    /// </summary>
    public async Task<int> DeleteByAccountAsync(
        AccountId accountId,
        CancellationToken cancellationToken = default)
    {
        // ExecuteDeleteAsync sends one DELETE statement right away and returns the number of rows
        // removed. It does not need SaveChanges and does not change entities already tracked by
        // the context.
        return await _context.Holdings
            .Where(h => h.AccountId == accountId)
            .ExecuteDeleteAsync(cancellationToken);
    }

    /// <summary>
    /// Deletes all holdings for a Plaid account (for re-syncing).
    /// </summary>
    public async Task<int> DeleteByPlaidAccountIdAsync(
        string plaidAccountId,
        CancellationToken cancellationToken = default)
    {
        // A blank ID deletes nothing and returns 0 without going to the database.
        if (string.IsNullOrWhiteSpace(plaidAccountId))
            return 0;

        return await _context.Holdings
            .Where(h => h.PlaidAccountId == plaidAccountId)
            .ExecuteDeleteAsync(cancellationToken);
    }

    /// <summary>
    /// Gets the total portfolio value grouped by security type.
    /// </summary>
    public async Task<IReadOnlyList<(SecurityType Type, decimal TotalValue, int HoldingCount)>> GetPortfolioSummaryByTypeAsync(
        AccountId? accountId = null,
        CancellationToken cancellationToken = default)
    {
        var query = _context.Holdings
            .Include(h => h.Security)
            .Where(h => h.Shares > 0);

        if (accountId is not null)
            query = query.Where(h => h.AccountId == accountId);

        var holdings = await query.ToListAsync(cancellationToken);

        // Grouping runs in memory on the loaded list. A holding's value is its InstitutionValue
        // amount when there is one, otherwise Shares times InstitutionPrice, so 10 shares with no
        // InstitutionValue at 25 gives 250. The element named Count fills HoldingCount because
        // tuple elements are matched by position.
        return holdings
            .Where(h => h.Security is not null)
            .GroupBy(h => h.Security.Type)
            .Select(g => (
                Type: g.Key,
                TotalValue: g.Sum(h => h.InstitutionValue?.Amount ?? h.Shares * h.InstitutionPrice),
                Count: g.Count()
            ))
            .OrderByDescending(x => x.TotalValue)
            .ToList();
    }

    // IRepository implementation
    public async Task AddAsync(Holding holding, CancellationToken cancellationToken = default)
    {
        // This only stages an insert, and the row is written when the context is saved.
        await _context.Holdings.AddAsync(holding, cancellationToken);
    }

    public Task UpdateAsync(Holding holding, CancellationToken cancellationToken = default)
    {
        // Update marks the holding as Modified, so all of its columns are written on the next
        // save.
        _context.Holdings.Update(holding);
        return Task.CompletedTask;
    }

    public Task DeleteAsync(Holding holding, CancellationToken cancellationToken = default)
    {
        // Remove marks the holding as Deleted, and the row is removed on the next save.
        _context.Holdings.Remove(holding);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Checks if a holding exists by its ID.
    /// </summary>
    public async Task<bool> ExistsAsync(
        HoldingId id,
        CancellationToken cancellationToken = default)
    {
        // Shares is not checked here either, so this is true for any stored row with this ID.
        return await _context.Holdings
            .AnyAsync(h => h.Id == id, cancellationToken);
    }

    /// <summary>
    /// Gets the IDs of securities that have holdings with shares.
    /// </summary>
    public async Task<IReadOnlyList<SecurityId>> GetSecurityIdsWithHoldingsAsync(
        CancellationToken cancellationToken = default)
    {
        // Distinct is applied in the query. A security whose holdings all have zero shares is not
        // returned.
        return await _context.Holdings
            .Where(h => h.Shares > 0)
            .Select(h => h.SecurityId)
            .Distinct()
            .ToListAsync(cancellationToken);
    }
}
