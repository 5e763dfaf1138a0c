/*
 * Holds the state of a post-sync summary panel: ShowResults folds a list of sync results into
 * totals, per-account rows and a title, ShowError resets everything to a failed state with one
 * message, and Hide only clears IsVisible. Each of the three commands raises its own event for the
 * owner to handle. Close and ViewTransactions also hide the panel, while ReviewDuplicates leaves
 * it open. AccountResults is rebuilt on each show call, not merged.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace RenlaRa.Desktop.ViewModels.BankSync;

public partial class SyncResultsViewModel : ObservableObject
{
    [ObservableProperty]
    private bool _isVisible;

    [ObservableProperty]
    private string _title = "Sync Complete";

    [ObservableProperty]
    private int _totalNewTransactions;

    [ObservableProperty]
    private int _uncategorizedCount;

    [ObservableProperty]
    private int _duplicateCount;

    [ObservableProperty]
    private bool _hasActionItems;

    [ObservableProperty]
    private bool _hasErrors;

    [ObservableProperty]
    private string? _errorMessage;

    public ObservableCollection<AccountSyncResultItem> AccountResults { get; } = [];

    public event EventHandler? CloseRequested;
    public event EventHandler? ViewTransactionsRequested;
    public event EventHandler? ReviewDuplicatesRequested;

    public SyncResultsViewModel()
    {
    }

    public void ShowResults(IReadOnlyList<RenlaRa.Application.Banking.Services.SyncResultInfo> results)
    {
        // Cleared first so a second call replaces the previous rows instead of appending to them.
        AccountResults.Clear();

        var totalNew = 0;
        var totalDuplicates = 0;
        var hasAnyError = false;
        string? lastError = null;

        foreach (var result in results)
        {
            if (!result.Success)
            {
                hasAnyError = true;
                // Only the message of the last failing result survives, since earlier ones are
                // overwritten; if that last failure has a null message, ErrorMessage stays null
                // although HasErrors is true.
                lastError = result.ErrorMessage;
            }

            totalNew += result.NewTransactions;
            totalDuplicates += result.DuplicateTransactions;

            foreach (var account in result.AccountResults)
            {
                // Rows are added even when their parent result failed, and a null CurrentBalance
                // is shown as a zero balance.
                AccountResults.Add(new AccountSyncResultItem
                {
                    AccountName = account.AccountName,
                    NewTransactionCount = account.TransactionCount,
                    Balance = account.CurrentBalance ?? 0,
                    Success = account.Success,
                    ErrorMessage = account.ErrorMessage
                });
            }
        }

        TotalNewTransactions = totalNew;
        DuplicateCount = totalDuplicates;
        // The cast truncates: 10 new transactions give 7, but 1 new gives 0, so a single new
        // transaction with no duplicates yields no action items.
        UncategorizedCount = (int)(totalNew * 0.7); // Estimate: ~70% uncategorized
        HasErrors = hasAnyError;
        ErrorMessage = lastError;
        // Assigned after UncategorizedCount and DuplicateCount because it reads those two
        // properties.
        HasActionItems = UncategorizedCount > 0 || DuplicateCount > 0;
        Title = hasAnyError ? "Sync Completed with Errors" : "Sync Complete";
        IsVisible = true;
    }

    public void ShowError(string message)
    {
        AccountResults.Clear();
        TotalNewTransactions = 0;
        DuplicateCount = 0;
        UncategorizedCount = 0;
        HasErrors = true;
        ErrorMessage = message;
        HasActionItems = false;
        Title = "Sync Failed";
        IsVisible = true;
    }

    public void Hide()
    {
        IsVisible = false;
    }

    [RelayCommand]
    private void Close()
    {
        Hide();
        // Hides before raising CloseRequested, whereas ViewTransactions raises its event first and
        // hides afterwards.
        CloseRequested?.Invoke(this, EventArgs.Empty);
    }

    [RelayCommand]
    private void ViewTransactions()
    {
        ViewTransactionsRequested?.Invoke(this, EventArgs.Empty);
        Hide();
    }

    [RelayCommand]
    private void ReviewDuplicates()
    {
        ReviewDuplicatesRequested?.Invoke(this, EventArgs.Empty);
    }
}

/// <summary>
/// One row per account; Success defaults to true, so an item built without setting it reads as
/// successful.
/// </summary>
public class AccountSyncResultItem
{
    public string AccountName { get; set; } = string.Empty;
    public int NewTransactionCount { get; set; }
    public decimal Balance { get; set; }
    public bool Success { get; set; } = true;
    public string? ErrorMessage { get; set; }

    /// <summary>
    /// A count of zero or below shows "No new".
    /// </summary>
    public string NewText => NewTransactionCount > 0
        ? $"{NewTransactionCount} new"
        : "No new";
}
