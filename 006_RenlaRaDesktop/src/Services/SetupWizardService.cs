using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RenlaRa.Desktop.ViewModels.Setup;

namespace RenlaRa.Desktop.Services;

/// <summary>
/// Represents the current state of the SetupWizard flow.
/// </summary>
public record SetupWizardState
{
    /// <summary>
    /// Gets the wizard view model, or null if the wizard is not active.
    /// </summary>
    public SetupWizardViewModel? WizardViewModel { get; init; }

    /// <summary>
    /// Gets a value indicating whether the wizard is currently visible.
    /// </summary>
    public bool IsVisible { get; init; } = false;
}

/// <summary>
/// Result from wizard completion indicating where to navigate.
/// </summary>
public record WizardCompletionResult
{
    /// <summary>
    /// Gets the ViewModel type to navigate to (null if no navigation needed).
    /// </summary>
    public Type? ShouldNavigateTo { get; init; }

    /// <summary>
    /// Gets an optional status message from the completion.
    /// </summary>
    public string? StatusMessage { get; init; }
}

/// <summary>
/// Describes a navigation destination.
/// </summary>
public record NavigationTarget
{
    /// <summary>
    /// Gets the ViewModel type to navigate to.
    /// </summary>
    public Type? ViewModelType { get; init; }

    /// <summary>
    /// Gets an optional parameter passed to the destination.
    /// </summary>
    public string? Parameter { get; init; }

    /// <summary>
    /// Gets an optional status message to show after navigating.
    /// </summary>
    public string? StatusMessage { get; init; }
}

/// <summary>
/// Result from SimpleFIN sync operation.
/// </summary>
public record SimpleFinSyncResult
{
    /// <summary>
    /// Gets a value indicating whether the sync completed successfully.
    /// </summary>
    public bool Success { get; init; }

    /// <summary>
    /// Gets the number of new transactions imported.
    /// </summary>
    public int NewTransactions { get; init; }

    /// <summary>
    /// Gets the number of duplicate transactions skipped.
    /// </summary>
    public int SkippedTransactions { get; init; }

    /// <summary>
    /// Gets the number of transactions automatically linked to recurring schedules.
    /// </summary>
    public int AutoLinkedTransactions { get; init; }

    /// <summary>
    /// Gets the error message if sync failed.
    /// </summary>
    public string? ErrorMessage { get; init; }

    /// <summary>
    /// Gets a value indicating whether the sync was cancelled by the user.
    /// </summary>
    public bool WasCancelled { get; init; }

    /// <summary>
    /// Gets a value indicating whether there are accounts without GL mappings that need attention.
    /// </summary>
    public bool HasUnmappedAccounts { get; init; }

    /// <summary>
    /// Gets a value indicating whether there were broken links between linked bank accounts and Chart of Accounts.
    /// </summary>
    public bool HasBrokenLinks { get; init; }

    /// <summary>
    /// Gets a value indicating whether SimpleFIN requires re-authentication.
    /// </summary>
    public bool RequiresReauthentication { get; init; }

    /// <summary>
    /// Gets connection errors.
    /// </summary>
    public IReadOnlyList<string> ConnectionErrors { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Gets stale data warnings.
    /// </summary>
    public IReadOnlyList<string> StaleDataWarnings { get; init; } = Array.Empty<string>();
}

/// <summary>
/// Callbacks for interactive SimpleFIN sync operations.
/// </summary>
public class SimpleFinSyncCallbacks
{
    /// <summary>
    /// Gets or sets a function to show the account mapping dialog.
    /// Returns the confirmed account mappings with balance, or null if cancelled.
    /// </summary>
    public Func<List<Application.Banking.Records.ExternalAccount>, Guid?, Task<List<SyncAccountInfo>?>>? ShowAccountMappingDialog { get; set; }

    /// <summary>
    /// Gets or sets a function to show the broken links dialog.
    /// Returns true if the user wants to cancel the sync, false to continue.
    /// </summary>
    public Func<List<Application.Banking.Queries.LinkedBankAccountDto>, Task<bool>>? ShowBrokenLinksDialog { get; set; }

    /// <summary>
    /// Gets or sets a callback to show the sync progress dialog.
    /// </summary>
    public Action<ViewModels.BankSync.SyncProgressDialogViewModel>? ShowProgressDialog { get; set; }

    /// <summary>
    /// Gets or sets a callback to hide the sync progress dialog.
    /// </summary>
    public Action? HideProgressDialog { get; set; }

    /// <summary>
    /// Gets or sets a callback invoked after a successful sync to refresh UI displays.
    /// </summary>
    public Func<Task>? OnSyncCompleted { get; set; }

    /// <summary>
    /// Gets or sets a function to show the duplicate review dialog during sync.
    /// Returns the user's decisions on flagged duplicates.
    /// </summary>
    public Func<
        IReadOnlyList<Application.Banking.Commands.DuplicateReviewItem>,
        IReadOnlyList<Application.Banking.Commands.StagedTransactionDto>,
        Guid,
        Guid,
        Task<IReadOnlyList<Application.Banking.Commands.DuplicateReviewDecision>>>? ShowDuplicateReviewDialog { get; set; }
}

/// <summary>
/// Information about an account for synchronization.
/// </summary>
/// <param name="ExternalId">The external account ID from SimpleFIN.</param>
/// <param name="DisplayName">The display name for the account.</param>
/// <param name="InternalAccountId">The mapped internal account ID.</param>
/// <param name="LinkedBankAccountId">The linked bank account ID.</param>
/// <param name="CurrentBalance">The current balance from SimpleFIN, or null if not included.</param>
/// <param name="BalanceDate">The date of the current balance from SimpleFIN, or null if not included.</param>
public record SyncAccountInfo(
    string ExternalId,
    string DisplayName,
    Guid InternalAccountId,
    Guid LinkedBankAccountId,
    decimal? CurrentBalance = null,
    DateTime? BalanceDate = null);

/// <summary>
/// Event args for sync progress updates.
/// </summary>
public class SyncProgressEventArgs : EventArgs
{
    /// <summary>
    /// Gets the number of accounts completed.
    /// </summary>
    public int CompletedAccounts { get; init; }

    /// <summary>
    /// Gets the total number of accounts.
    /// </summary>
    public int TotalAccounts { get; init; }

    /// <summary>
    /// Gets the name of the current account being synced.
    /// </summary>
    public string CurrentAccountName { get; init; } = string.Empty;

    /// <summary>
    /// Gets the total new transactions so far.
    /// </summary>
    public int TotalNewTransactions { get; init; }

    /// <summary>
    /// Gets the total skipped transactions so far.
    /// </summary>
    public int TotalSkippedTransactions { get; init; }
}

/// <summary>
/// Event args for sync completion.
/// </summary>
public class SyncCompletedEventArgs : EventArgs
{
    /// <summary>
    /// Gets a value indicating whether the sync succeeded.
    /// </summary>
    public bool Success { get; init; }

    /// <summary>
    /// Gets the number of new transactions.
    /// </summary>
    public int NewTransactions { get; init; }

    /// <summary>
    /// Gets the number of skipped transactions.
    /// </summary>
    public int SkippedTransactions { get; init; }

    /// <summary>
    /// Gets a value indicating whether the sync was cancelled.
    /// </summary>
    public bool WasCancelled { get; init; }

    /// <summary>
    /// Gets the error message if sync failed.
    /// </summary>
    public string? ErrorMessage { get; init; }
}
