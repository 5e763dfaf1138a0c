/*
 * Answers every investment transaction query with emptiness. Lookups by id or import id give null,
 * all list queries give empty lists, existence checks give false and the dividend total gives
 * zero. Writes complete immediately and keep nothing, so nothing added is ever found again. With
 * no shared state, the methods can be called in any order. Arguments such as date ranges, counts
 * and filters are accepted but do not change the result.
 */
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Infrastructure.Data.Repositories.Null;

/// <summary>
/// Null object implementation of IInvestmentTransactionRepository.
/// Returns empty results for all queries - useful for feature flags
/// and when investment transaction functionality is disabled.
/// </summary>
public class NullInvestmentTransactionRepository : IInvestmentTransactionRepository
{
    /// <summary>
    /// A typed null is needed so that FromResult produces Task&lt;InvestmentTransaction?&gt;.
    /// </summary>
    public Task<InvestmentTransaction?> GetByIdAsync(InvestmentTransactionId id, CancellationToken ct = default)
        => Task.FromResult<InvestmentTransaction?>(null);

    public Task<IEnumerable<InvestmentTransaction>> GetAllAsync(CancellationToken ct = default)
        => Task.FromResult(Enumerable.Empty<InvestmentTransaction>());

    /// <summary>
    /// Add, update and delete do no work and return the already completed task, so awaiting them
    /// finishes at once.
    /// </summary>
    public Task AddAsync(InvestmentTransaction entity, CancellationToken ct = default)
        => Task.CompletedTask;

    public Task UpdateAsync(InvestmentTransaction entity, CancellationToken ct = default)
        => Task.CompletedTask;

    public Task DeleteAsync(InvestmentTransaction entity, CancellationToken ct = default)
        => Task.CompletedTask;

    public Task<bool> ExistsAsync(InvestmentTransactionId id, CancellationToken ct = default)
        => Task.FromResult(false);

    public Task<IReadOnlyList<InvestmentTransaction>> GetByAccountAsync(AccountId accountId, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<InvestmentTransaction>>([]);

    /// <summary>
    /// The range is not checked, so one with startDate after endDate gets the same empty list as
    /// any other.
    /// </summary>
    public Task<IReadOnlyList<InvestmentTransaction>> GetByAccountAndDateRangeAsync(AccountId accountId, DateOnly startDate, DateOnly endDate, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<InvestmentTransaction>>([]);

    public Task<IReadOnlyList<InvestmentTransaction>> GetBySecurityAsync(SecurityId securityId, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<InvestmentTransaction>>([]);

    /// <summary>
    /// Returning false means a duplicate check by import id treats every id as new, and
    /// GetByImportIdAsync below likewise finds nothing.
    /// </summary>
    public Task<bool> ExistsByImportIdAsync(string importId, CancellationToken cancellationToken = default)
        => Task.FromResult(false);

    public Task<InvestmentTransaction?> GetByImportIdAsync(string importId, CancellationToken cancellationToken = default)
        => Task.FromResult<InvestmentTransaction?>(null);

    /// <summary>
    /// count is ignored, so a zero or negative value does not fail and still gives an empty list.
    /// </summary>
    public Task<IReadOnlyList<InvestmentTransaction>> GetRecentAsync(AccountId accountId, int count = 50, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<InvestmentTransaction>>([]);

    public Task<IReadOnlyList<InvestmentTransaction>> GetWithSecuritiesAsync(AccountId? accountId = null, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<InvestmentTransaction>>([]);

    public Task<IReadOnlyList<InvestmentTransaction>> GetByTypeAsync(InvestmentTransactionType type, AccountId? accountId = null, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<InvestmentTransaction>>([]);

    public Task<IReadOnlyList<InvestmentTransaction>> GetDividendsAsync(DateOnly startDate, DateOnly endDate, AccountId? accountId = null, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<InvestmentTransaction>>([]);

    /// <summary>
    /// The m suffix makes the literal a decimal, so FromResult infers Task&lt;decimal&gt;. A plain
    /// 0 would give Task&lt;int&gt;, which does not match the signature.
    /// </summary>
    public Task<decimal> GetTotalDividendsAsync(DateOnly startDate, DateOnly endDate, AccountId? accountId = null, CancellationToken cancellationToken = default)
        => Task.FromResult(0m);
}
