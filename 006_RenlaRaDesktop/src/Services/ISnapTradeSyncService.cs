namespace RenlaRa.Desktop.Services;

/// <summary>Synchronizes SnapTrade brokerage holdings into RenlaRa investment accounts.</summary>
public interface ISnapTradeSyncService
{
    /// <summary>
    /// True while a holdings sync runs; check it before calling SyncAsync or SyncAccountsAsync
    /// again.
    /// </summary>
    bool IsSyncing { get; }

    /// <summary>Fetches all SnapTrade holdings and creates/updates RenlaRa investment accounts.</summary>
    Task<SnapTradeSyncResult> SyncAsync(
        SnapTradeSyncCallbacks callbacks,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Performs a holdings refresh for a specific set of account mappings.
    /// </summary>
    Task<(int UpdatedHoldings, int NewSecurities)> SyncAccountsAsync(
        IReadOnlyList<BrokerSyncAccountInfo> accountsToSync,
        ViewModels.BankSync.SyncProgressDialogViewModel progressDialog,
        CancellationToken cancellationToken = default);

    /// <summary>Returns a SnapTrade portal URL for connecting a new brokerage account.</summary>
    Task<string?> GetConnectionPortalUrlAsync(CancellationToken cancellationToken = default);

    /// <summary>Returns true if SnapTrade is connected.</summary>
    Task<bool> IsConnectedAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Holdings-specific progress and completion events, separate from the SimpleFIN service's
    /// events of the same names.
    /// </summary>
    event EventHandler<HoldingsSyncProgressEventArgs>? SyncProgressChanged;
    event EventHandler<HoldingsSyncCompletedEventArgs>? SyncCompleted;
}
