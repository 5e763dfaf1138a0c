/*
 * Serves as a security store that holds nothing. Every lookup, whether by id, symbol, Plaid id or
 * combined identifiers, gives null. Searches and listings give empty lists, and the existence and
 * symbol checks give false. Add, update and delete finish without storing anything and share no
 * state with the queries.
 */
using RenlaRa.Domain.Investments;

namespace RenlaRa.Infrastructure.Data.Repositories.Null;

/// <summary>
/// Null object implementation of ISecurityRepository.
/// Returns empty results for all queries - useful for feature flags
/// and when investment functionality is disabled.
/// </summary>
public class NullSecurityRepository : ISecurityRepository
{
    public Task<Security?> GetByIdAsync(SecurityId id, CancellationToken ct = default)
        => Task.FromResult<Security?>(null);

    public Task<IEnumerable<Security>> GetAllAsync(CancellationToken ct = default)
        => Task.FromResult(Enumerable.Empty<Security>());

    public Task AddAsync(Security entity, CancellationToken ct = default)
        => Task.CompletedTask;

    public Task UpdateAsync(Security entity, CancellationToken ct = default)
        => Task.CompletedTask;

    public Task DeleteAsync(Security entity, CancellationToken ct = default)
        => Task.CompletedTask;

    public Task<bool> ExistsAsync(SecurityId id, CancellationToken ct = default)
        => Task.FromResult(false);

    public Task<Security?> GetBySymbolAsync(string symbol, CancellationToken cancellationToken = default)
        => Task.FromResult<Security?>(null);

    public Task<Security?> GetByPlaidIdAsync(string plaidSecurityId, CancellationToken cancellationToken = default)
        => Task.FromResult<Security?>(null);

    /// <summary>
    /// All three identifiers may be null and none is inspected, so a call passing only nulls gives
    /// null rather than an error.
    /// </summary>
    public Task<Security?> GetByIdentifiersAsync(string? plaidSecurityId, string? ticker, string? isin, CancellationToken cancellationToken = default)
        => Task.FromResult<Security?>(null);

    /// <summary>
    /// limit is not applied; the result is empty for any value, including zero.
    /// </summary>
    public Task<IReadOnlyList<Security>> SearchByNameAsync(string searchTerm, int limit = 20, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<Security>>([]);

    public Task<IReadOnlyList<Security>> GetAllActiveAsync(CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<Security>>([]);

    public Task<IReadOnlyList<Security>> GetByTypeAsync(SecurityType type, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<Security>>([]);

    public Task<IReadOnlyList<Security>> SearchAsync(string searchTerm, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<Security>>([]);

    /// <summary>
    /// False means a symbol uniqueness check passes for every symbol, whatever excludeId holds.
    /// </summary>
    public Task<bool> SymbolExistsAsync(string symbol, SecurityId? excludeId = null, CancellationToken cancellationToken = default)
        => Task.FromResult(false);

    /// <summary>
    /// No security is reported as stale for any staleAfter value, so a price refresh driven by this
    /// list has nothing to update.
    /// </summary>
    public Task<IReadOnlyList<Security>> GetSecuritiesNeedingPriceUpdateAsync(DateTime staleAfter, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<Security>>([]);
}
