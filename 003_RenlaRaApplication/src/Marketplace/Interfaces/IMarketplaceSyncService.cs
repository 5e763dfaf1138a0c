namespace RenlaRa.Application.Marketplace.Interfaces;

/// <summary>
/// Orchestrates pulling settlements from marketplace platform APIs.
/// </summary>
public interface IMarketplaceSyncService
{
    /// <summary>
    /// Syncs settlements from a specific marketplace account.
    /// </summary>
    /// <param name="marketplaceAccountId">Marketplace account ID.</param>
    /// <param name="ct">Cancellation token.</param>
    Task SyncAccountAsync(Guid marketplaceAccountId, CancellationToken ct = default);

    /// <summary>
    /// Syncs all enabled marketplace accounts.
    /// </summary>
    /// <param name="ct">Cancellation token.</param>
    Task SyncAllAsync(CancellationToken ct = default);
}
