/*
 * Fulfils the marketplace sync contract without contacting any marketplace. Each method writes one
 * informational log entry and returns an already completed task.
 */
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Marketplace.Interfaces;

namespace RenlaRa.Application.Marketplace.Services;

/// <summary>
/// Placeholder marketplace sync service; it only logs that API synchronisation is not available.
/// </summary>
public class MarketplaceSyncService : IMarketplaceSyncService
{
    private readonly ILogger<MarketplaceSyncService> _logger;

    public MarketplaceSyncService(ILogger<MarketplaceSyncService> logger) => _logger = logger;

    /// <summary>
    /// The cancellation token is not observed, and the account id is used only in the log message.
    /// </summary>
    public Task SyncAccountAsync(Guid marketplaceAccountId, CancellationToken ct = default)
    {
        _logger.LogInformation("Marketplace sync not yet implemented for account {AccountId}", marketplaceAccountId);
        return Task.CompletedTask;
    }

    public Task SyncAllAsync(CancellationToken ct = default)
    {
        _logger.LogInformation("Marketplace sync-all not yet implemented");
        return Task.CompletedTask;
    }
}
