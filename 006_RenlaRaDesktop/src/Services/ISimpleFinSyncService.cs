namespace RenlaRa.Desktop.Services;

/// <summary>Synchronizes SimpleFIN bank connections to RenlaRa accounts.</summary>
public interface ISimpleFinSyncService
{
    /// <summary>
    /// True while a SimpleFIN sync runs; check it before starting another.
    /// </summary>
    bool IsSyncing { get; }

    /// <summary>Performs a full sync across all linked SimpleFIN accounts.</summary>
    Task<SimpleFinSyncResult> SyncAsync(
        SimpleFinSyncCallbacks callbacks,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Performs a sync for a specific set of SimpleFIN account mappings.
    /// </summary>
    Task<(int NewTransactions, int SkippedTransactions, int AutoLinkedTransactions)> SyncAccountsAsync(
        IReadOnlyList<SyncAccountInfo> accountsToSync,
        ViewModels.BankSync.SyncProgressDialogViewModel progressDialog,
        CancellationToken cancellationToken = default,
        SimpleFinSyncCallbacks? callbacks = null);

    /// <summary>
    /// Reports progress during a run; SyncCompleted signals that the run ended.
    /// </summary>
    event EventHandler<SyncProgressEventArgs>? SyncProgressChanged;
    event EventHandler<SyncCompletedEventArgs>? SyncCompleted;
}
