using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Marketplace;

/// <summary>
/// Contract for marketplace payouts and their lines.
/// </summary>
public interface ISettlementRepository : IRepository<Settlement, SettlementId>
{
    /// <summary>
    /// This and the matching date-range method load settlements without their lines; the
    /// includeLines overloads let callers choose.
    /// </summary>
    Task<IEnumerable<Settlement>> GetByMarketplaceAccountAsync(
        MarketplaceAccountId marketplaceAccountId,
        CancellationToken ct = default);

    Task<IEnumerable<Settlement>> GetByDateRangeAsync(
        MarketplaceAccountId marketplaceAccountId,
        DateOnly start,
        DateOnly end,
        CancellationToken ct = default);

    /// <summary>
    /// Gets a settlement with all its lines loaded.
    /// </summary>
    Task<Settlement?> GetWithLinesAsync(
        SettlementId id,
        CancellationToken ct = default);

    /// <summary>
    /// Gets the settlement containing a specific line.
    /// </summary>
    Task<Settlement?> GetByLineIdAsync(
        SettlementLineId lineId,
        CancellationToken ct = default);

    /// <summary>
    /// Gets settlements by marketplace account with lines included.
    /// </summary>
    Task<IEnumerable<Settlement>> GetByMarketplaceAccountAsync(
        MarketplaceAccountId marketplaceAccountId,
        bool includeLines,
        CancellationToken ct = default);

    /// <summary>
    /// Gets settlements within a date range with lines included.
    /// </summary>
    Task<IEnumerable<Settlement>> GetByDateRangeAsync(
        MarketplaceAccountId marketplaceAccountId,
        DateOnly start,
        DateOnly end,
        bool includeLines,
        CancellationToken ct = default);

    /// <summary>
    /// Gets a settlement by external ID for deduplication.
    /// </summary>
    Task<Settlement?> GetByExternalIdAsync(
        MarketplaceAccountId marketplaceAccountId,
        string externalSettlementId,
        CancellationToken ct = default);

    /// <summary>
    /// Gets all settlements within a date range across all marketplace accounts.
    /// </summary>
    Task<IEnumerable<Settlement>> GetAllByDateRangeAsync(
        DateOnly start,
        DateOnly end,
        bool includeLines = false,
        CancellationToken ct = default);

    /// <summary>
    /// Gets settlements that have unmapped lines.
    /// </summary>
    Task<IEnumerable<Settlement>> GetWithUnmappedLinesAsync(
        CancellationToken ct = default);

    /// <summary>
    /// Gets count of unmapped lines across all settlements.
    /// </summary>
    Task<int> GetUnmappedLineCountAsync(CancellationToken ct = default);
}
