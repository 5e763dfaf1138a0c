using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Investments.DTOs;
using RenlaRa.Application.Investments.Records;
using RenlaRa.Desktop.ViewModels.BankSync;

namespace RenlaRa.Desktop.Services;

/// <summary>
/// Result of a brokerage sync operation including account mapping.
/// </summary>
public record SnapTradeSyncResult
{
    /// <summary>
    /// Success is false by default, so a result built without setting it reads as a failure.
    /// </summary>
    public bool Success { get; init; }
    public int UpdatedHoldings { get; init; }
    public int NewSecurities { get; init; }
    public int DeletedHoldings { get; init; }
    public string? ErrorMessage { get; init; }
    /// <summary>
    /// WasCancelled is only set by Cancelled, which also sets Success false, so a cancelled sync
    /// never counts as a success.
    /// </summary>
    public bool WasCancelled { get; init; }

    /// <summary>
    /// True if there are unmapped brokerage accounts that need user attention.
    /// When true, holdings should only be shown for the master portfolio account.
    /// </summary>
    public bool HasUnmappedAccounts { get; init; }

    /// <summary>
    /// True if one or more account links are broken (broker access lost).
    /// User should be notified and offered to re-link.
    /// </summary>
    public bool HasBrokenLinks { get; init; }

    /// <summary>
    /// Failed leaves every count at zero and WasCancelled false, so callers can tell a failure from
    /// a cancellation by that flag.
    /// </summary>
    public static SnapTradeSyncResult Failed(string message) => new()
    {
        Success = false,
        ErrorMessage = message
    };

    /// <summary>
    /// Cancelled sets Success false with no ErrorMessage; check WasCancelled before showing an
    /// error, since the message is null here.
    /// </summary>
    public static SnapTradeSyncResult Cancelled() => new()
    {
        Success = false,
        WasCancelled = true
    };
}

/// <summary>
/// Callbacks for SnapTrade sync dialogs.
/// </summary>
public class SnapTradeSyncCallbacks
{
    /// <summary>
    /// Shows the account mapping dialog and returns mappings or null if cancelled.
    /// If preSelectedExternalAccountId is provided, that account will be auto-expanded.
    /// </summary>
    public Func<List<ExternalBrokerAccount>, Guid?, Task<List<BrokerSyncAccountInfo>?>>? ShowAccountMappingDialog { get; set; }

    /// <summary>
    /// Shows the broken links dialog when account links are invalid.
    /// </summary>
    public Func<List<LinkedBrokerAccountDto>, Task<bool>>? ShowBrokenLinksDialog { get; set; }

    /// <summary>
    /// Called when sync progress should be shown and allowed to complete in background.
    /// </summary>
    public Action<SyncProgressDialogViewModel>? ShowProgressDialog { get; set; }

    /// <summary>
    /// Called to hide the progress dialog.
    /// </summary>
    public Action? HideProgressDialog { get; set; }

    /// <summary>
    /// Called after sync completes to refresh holdings grid.
    /// </summary>
    public Func<Task>? OnSyncCompleted { get; set; }
}
