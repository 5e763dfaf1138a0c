using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Investments;

/// <summary>
/// Repository interface for Security entities.
/// </summary>
public interface ISecurityRepository : IRepository<Security, SecurityId>
{
    /// <summary>
    /// Gets a security by its ticker symbol.
    /// </summary>
    Task<Security?> GetBySymbolAsync(
        string symbol,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets a security by its Plaid security ID.
    /// </summary>
    Task<Security?> GetByPlaidIdAsync(
        string plaidSecurityId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets a security by external identifiers (Plaid, ticker, or ISIN).
    /// </summary>
    Task<Security?> GetByIdentifiersAsync(
        string? plaidSecurityId,
        string? ticker,
        string? isin,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets all securities that are actively traded.
    /// </summary>
    Task<IReadOnlyList<Security>> GetAllActiveAsync(
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets securities by type.
    /// </summary>
    Task<IReadOnlyList<Security>> GetByTypeAsync(
        SecurityType type,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Searches securities by name or symbol.
    /// </summary>
    Task<IReadOnlyList<Security>> SearchAsync(
        string searchTerm,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Searches securities by name with a result limit.
    /// </summary>
    Task<IReadOnlyList<Security>> SearchByNameAsync(
        string searchTerm,
        int limit = 20,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Checks if a security with the given symbol exists.
    /// </summary>
    Task<bool> SymbolExistsAsync(
        string symbol,
        SecurityId? excludeId = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets securities that need price updates (stale prices).
    /// </summary>
    Task<IReadOnlyList<Security>> GetSecuritiesNeedingPriceUpdateAsync(
        DateTime staleAfter,
        CancellationToken cancellationToken = default);
}
