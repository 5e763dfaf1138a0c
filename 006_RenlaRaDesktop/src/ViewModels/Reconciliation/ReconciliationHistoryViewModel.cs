/*
 * Shows the reconciliation history of one account: it loads records through MediatR queries into
 * an observable list, keeps a selected record with a text summary, and hands view, export, print,
 * undo and close actions to callbacks the host sets. InitializeAsync must run first, because it
 * sets AccountId, resolves the account name and then loads the history that every later command
 * reads. Opening a statement fetches its bytes and stored file name, writes them to a temp file
 * and lets the shell open it. RefreshAsync can clear cached data before reloading, but only when a
 * cache invalidation service was supplied.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Desktop.Services;
using ReconciliationCompletionStatus = RenlaRa.Domain.Reconciliation.ReconciliationStatus;

namespace RenlaRa.Desktop.ViewModels.Reconciliation;

public partial class ReconciliationHistoryViewModel : ViewModelBase
{
    private readonly ISender _sender;
    private readonly ICacheInvalidationService? _cacheInvalidationService;

    [ObservableProperty]
    private Guid _accountId;

    [ObservableProperty]
    private string _accountName = string.Empty;

    /// <summary>
    /// The reconciliation currently being viewed.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasSelection))]
    [NotifyPropertyChangedFor(nameof(SelectedRecordDetails))]
    private ReconciliationHistoryRecord? _selectedRecord;

    [ObservableProperty]
    private bool _isLoading;

    /// <summary>
    /// Reconciliation history for the selected account.
    /// </summary>
    public ObservableCollection<ReconciliationHistoryRecord> HistoryRecords { get; } = new();

    public bool HasSelection => SelectedRecord != null;
    /// <summary>
    /// Built only from SelectedRecord. For example, 10 transactions with 2 added and 1 merged give
    /// "Transactions: 10 (2 added, 1 merged during reconciliation)". LoadHistoryAsync sets both
    /// counts to 0, so loaded records show only the plain count.
    /// </summary>
    public string SelectedRecordDetails
    {
        get
        {
            if (SelectedRecord == null) return string.Empty;
            return $"Reconciled by: {SelectedRecord.ReconciledBy ?? "Unknown"}\n" +
                   $"Completed: {SelectedRecord.CompletedDate:MMMM d, yyyy 'at' h:mm tt}\n" +
                   $"Transactions: {SelectedRecord.TransactionCount}" +
                   (SelectedRecord.AddedTransactionCount > 0 ? $" ({SelectedRecord.AddedTransactionCount} added" : "") +
                   (SelectedRecord.MergedTransactionCount > 0 ? $", {SelectedRecord.MergedTransactionCount} merged" : "") +
                   (SelectedRecord.AddedTransactionCount > 0 || SelectedRecord.MergedTransactionCount > 0 ? " during reconciliation)" : "") +
                   $"\nAdjustments: {(SelectedRecord.HasAdjustments ? "Yes" : "None")}";
        }
    }

    /// <summary>
    /// Set by the host. Each command does nothing while no record is selected or its callback is
    /// unset.
    /// </summary>
    public Action<ReconciliationHistoryRecord>? OnViewTransactions { get; set; }
    public Action<ReconciliationHistoryRecord>? OnExport { get; set; }
    public Action<ReconciliationHistoryRecord>? OnPrint { get; set; }
    public Action<ReconciliationHistoryRecord>? OnUndoReconciliation { get; set; }
    public Action? OnClose { get; set; }

    /// <summary>
    /// The sender is required. The cache service is optional, and without it RefreshAsync reloads
    /// without clearing any cache.
    /// </summary>
    public ReconciliationHistoryViewModel(
        ISender sender,
        ICacheInvalidationService? cacheInvalidationService = null)
    {
        _sender = sender ?? throw new ArgumentNullException(nameof(sender));
        _cacheInvalidationService = cacheInvalidationService;
    }

    public async Task InitializeAsync(Guid accountId)
    {
        AccountId = accountId;

        // Load account name
        var account = await _sender.Send(new Application.Accounts.Queries.GetAccountById.GetAccountByIdQuery(accountId));
        AccountName = account?.Name ?? "Unknown Account";

        // Load history
        await LoadHistoryAsync();
    }

    /// <summary>
    /// Sets AccountId at once and discards the task, so callers don't wait for the name or the
    /// history to load.
    /// </summary>
    public void Initialize(Guid accountId)
    {
        AccountId = accountId;
        _ = InitializeAsync(accountId);
    }

    /// <summary>
    /// The list is cleared before the query runs, so it stays empty if the query throws. The
    /// exception still reaches the caller, and finally always resets IsLoading.
    /// </summary>
    private async Task LoadHistoryAsync()
    {
        IsLoading = true;
        HistoryRecords.Clear();

        try
        {
            var records = await _sender.Send(new Application.Reconciliation.Queries.GetReconciliations.GetReconciliationsQuery(AccountId, false));

            foreach (var r in records)
            {
                // A missing CompletedAt becomes DateTime.MinValue. Any status text other than
                // "Completed" or "InProgress" maps to Cancelled. The added and merged counts,
                // adjustments and ReconciledBy are fixed values, not read from the query result.
                var record = new ReconciliationHistoryRecord
                {
                    Id = r.Id,
                    AccountId = r.AccountId,
                    AccountName = r.AccountName,
                    CompletedDate = r.CompletedAt ?? DateTime.MinValue,
                    StatementDate = r.StatementDate.ToDateTime(TimeOnly.MinValue),
                    StatementBalance = r.StatementBalance,
                    TransactionCount = r.TransactionCount,
                    AddedTransactionCount = 0,
                    MergedTransactionCount = 0,
                    HasAdjustments = false,
                    ReconciledBy = "User",
                    Status = r.Status == "Completed" ? ReconciliationCompletionStatus.Completed :
                             r.Status == "InProgress" ? ReconciliationCompletionStatus.InProgress :
                             ReconciliationCompletionStatus.Cancelled,
                    StatementId = r.StatementId
                };
                HistoryRecords.Add(record);
            }

            // Default to showing the first record in the list.
            if (HistoryRecords.Count > 0)
            {
                // When the query returns no records, the previous selection is left unchanged.
                SelectedRecord = HistoryRecords[0];
            }
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private void ViewTransactions()
    {
        if (SelectedRecord != null)
        {
            OnViewTransactions?.Invoke(SelectedRecord);
        }
    }

    [RelayCommand]
    private void Export()
    {
        if (SelectedRecord != null)
        {
            OnExport?.Invoke(SelectedRecord);
        }
    }

    [RelayCommand]
    private void Print()
    {
        if (SelectedRecord != null)
        {
            OnPrint?.Invoke(SelectedRecord);
        }
    }

    /// <summary>
    /// Opens the saved bank statement PDF of the selected record in the OS's default PDF viewer
    /// by writing it to a temp file and launching it with <c>UseShellExecute</c>.
    /// </summary>
    [RelayCommand]
    private async Task OpenStatementAsync()
    {
        // Records without a saved statement return quietly, with no error shown.
        if (SelectedRecord?.StatementId == null) return;

        try
        {
            var statementId = SelectedRecord.StatementId.Value;
            var content = await _sender.Send(
                new Application.Statements.Queries.GetStatementContent.GetStatementContentQuery(statementId));

            // A null content means the bytes are missing locally, which is reported as an error
            // rather than thrown.
            if (content == null)
            {
                SetError(
                    "This statement isn't available on this machine yet. It may not have been migrated to the server.");
                return;
            }

            // Use the stored original file name, falling back to one built from the statement id.
            var pathInfo = await _sender.Send(
                new Application.Statements.Queries.GetStatementStoragePath.GetStatementStoragePathQuery(statementId));
            var fileName = GetStatementFileName(pathInfo?.FileName, statementId);
            // The "RenlaRa_" prefix groups these files in the temp folder. WriteAllBytesAsync
            // overwrites an earlier file with the same name.
            var tempPath = Path.Combine(Path.GetTempPath(), "RenlaRa_" + fileName);
            await File.WriteAllBytesAsync(tempPath, content);

            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = tempPath, UseShellExecute = true
            });
        }
        catch (Exception ex)
        {
            SetError("Failed to open statement: " + ex.Message);
        }
    }

    /// <summary>
    /// Reduces the stored original file name to a plain file name with a .pdf extension,
    /// falling back to one built from the statement id.
    /// </summary>
    private static string GetStatementFileName(string? storedName, Guid statementId)
    {
        // Backslashes become '/' first, so a Windows-style stored path reduces to its last segment
        // on any OS. For example, "C:\docs\march" gives "march", which becomes "march.pdf".
        // Invalid file name characters are then replaced with '_'.
        var name = Path.GetFileName((storedName ?? string.Empty).Replace('\\', '/'));
        foreach (var c in Path.GetInvalidFileNameChars())
        {
            name = name.Replace(c, '_');
        }

        // A null, blank or dots-only name such as "..." falls back to "statement_" plus the id as
        // 32 hex digits, with no hyphens, then ".pdf".
        if (string.IsNullOrWhiteSpace(name) || name.Trim('.').Length == 0)
        {
            return $"statement_{statementId:N}.pdf";
        }

        // The comparison ignores case, so "report.PDF" is kept as it is, while "report.txt"
        // becomes "report.txt.pdf".
        if (!string.Equals(Path.GetExtension(name), ".pdf", StringComparison.OrdinalIgnoreCase))
        {
            name += ".pdf";
        }

        return name;
    }

    [RelayCommand]
    private void UndoReconciliation()
    {
        if (SelectedRecord != null)
        {
            OnUndoReconciliation?.Invoke(SelectedRecord);
        }
    }

    [RelayCommand]
    private void Close()
    {
        OnClose?.Invoke();
    }

    /// <summary>
    /// When the removed record was selected, the selection moves to the first remaining record, or
    /// to null once the list is empty.
    /// </summary>
    public void RemoveRecord(ReconciliationHistoryRecord record)
    {
        HistoryRecords.Remove(record);
        if (SelectedRecord == record)
        {
            SelectedRecord = HistoryRecords.FirstOrDefault();
        }
    }

    public async Task RefreshAsync()
    {
        // Clear any cached data before reloading, so the page reflects changes made outside
        // this ViewModel rather than serving a stale snapshot.
        _cacheInvalidationService?.InvalidateAll("ManualRefresh");
        // Reloading clears the list and may replace the selection with the first record, so an
        // earlier selection isn't kept.
        await LoadHistoryAsync();
    }

    public void ShowError(string message)
    {
        SetError(message);
    }

    [RelayCommand]
    private void DismissError()
    {
        ClearError();
    }
}
