/*
 * Stands in for the holding store by answering every call with a completed task that carries no
 * data. Lookups give null, list queries give empty lists, existence checks give false, deletes
 * report zero rows and writes do nothing. No state is kept, so a holding that was added is never
 * returned by a later query, and the methods can be called in any order. The portfolio total is
 * the one query that answers with values rather than emptiness.
 */
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Infrastructure.Data.Repositories.Null;

/// <summary>
/// Null object implementation of IHoldingRepository.
/// Returns empty results for all queries - useful for feature flags
/// and when investment holding functionality is disabled.
/// </summary>
public class NullHoldingRepository : IHoldingRepository
{
    /// <summary>
    /// The explicit type argument is needed because a bare null literal gives FromResult nothing to
    /// infer the Holding? result type from.
    /// </summary>
    public Task<Holding?> GetByIdAsync(HoldingId id, CancellationToken ct = default)
        => Task.FromResult<Holding?>(null);

    /// <summary>
    /// This parameterless overload returns IEnumerable, unlike the list-returning GetAllAsync below
    /// that takes includeZeroShares. Enumerable.Empty already has the right type, so no type
    /// argument is given.
    /// </summary>
    public Task<IEnumerable<Holding>> GetAllAsync(CancellationToken ct = default)
        => Task.FromResult(Enumerable.Empty<Holding>());

    /// <summary>
    /// Add, update and delete finish at once without keeping the entity. The token is not observed,
    /// so a cancelled token causes no cancellation here.
    /// </summary>
    public Task AddAsync(Holding entity, CancellationToken ct = default)
        => Task.CompletedTask;

    public Task UpdateAsync(Holding entity, CancellationToken ct = default)
        => Task.CompletedTask;

    public Task DeleteAsync(Holding entity, CancellationToken ct = default)
        => Task.CompletedTask;

    public Task<bool> ExistsAsync(HoldingId id, CancellationToken ct = default)
        => Task.FromResult(false);

    public Task<Holding?> GetByAccountAndSecurityAsync(AccountId accountId, SecurityId securityId, CancellationToken cancellationToken = default)
        => Task.FromResult<Holding?>(null);

    public Task<IReadOnlyList<Holding>> GetByAccountAsync(AccountId accountId, bool includeZeroShares = false, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<Holding>>([]);

    public Task<IReadOnlyList<Holding>> GetBySecurityAsync(SecurityId securityId, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<Holding>>([]);

    public Task<IReadOnlyList<Holding>> GetAllAsync(bool includeZeroShares = false, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<Holding>>([]);

    public Task<IReadOnlyList<Holding>> GetWithSecuritiesAsync(AccountId? accountId = null, bool includeZeroShares = false, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<Holding>>([]);

    public Task<bool> ExistsAsync(AccountId accountId, SecurityId securityId, CancellationToken cancellationToken = default)
        => Task.FromResult(false);

    /// <summary>
    /// TotalValue is declared nullable, yet a zero USD amount from Money.Zero is returned for it
    /// and for CostBasis, so callers get a zero total rather than null.
    /// </summary>
    public Task<(Money? TotalValue, Money CostBasis)> GetTotalPortfolioValueAsync(CancellationToken cancellationToken = default)
        => Task.FromResult<(Money?, Money)>((Money.Zero(Currency.USD), Money.Zero(Currency.USD)));

    public Task<IReadOnlyList<Holding>> GetByPlaidAccountIdAsync(string plaidAccountId, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<Holding>>([]);

    /// <summary>
    /// Reports zero removed rows whatever account is given; the Plaid variant below does the same.
    /// </summary>
    public Task<int> DeleteByAccountAsync(AccountId accountId, CancellationToken cancellationToken = default)
        => Task.FromResult(0);

    public Task<int> DeleteByPlaidAccountIdAsync(string plaidAccountId, CancellationToken cancellationToken = default)
        => Task.FromResult(0);

    /// <summary>
    /// The tuple conversion matches elements by position, so naming the third element Count here
    /// still fills the declared HoldingCount field.
    /// </summary>
    public Task<IReadOnlyList<(SecurityType Type, decimal TotalValue, int HoldingCount)>> GetPortfolioSummaryByTypeAsync(AccountId? accountId = null, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<(SecurityType Type, decimal TotalValue, int Count)>>([]);

    public Task<IReadOnlyList<SecurityId>> GetSecurityIdsWithHoldingsAsync(CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<SecurityId>>([]);
}
