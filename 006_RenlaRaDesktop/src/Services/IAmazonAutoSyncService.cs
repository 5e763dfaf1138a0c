using System;
using System.Threading;
using System.Threading.Tasks;

namespace RenlaRa.Desktop.Services;

/// <summary>
/// Abstraction for the Amazon auto-sync workflow.
/// </summary>
public interface IAmazonAutoSyncService
{
    /// <summary>
    /// Run a full Amazon auto-sync and pull order data.
    /// </summary>
    /// <param name="lastOrderDate">Most recent order already imported</param>
    /// <param name="progress">Optional progress callback for UI status</param>
    /// <param name="cancellationToken">Cancel the operation</param>
    /// <returns>Result of the sync</returns>
    Task<AmazonAutoSyncResult> SyncAsync(
        DateOnly? lastOrderDate = null,
        System.IProgress<string>? progress = null,
        CancellationToken cancellationToken = default);
}
