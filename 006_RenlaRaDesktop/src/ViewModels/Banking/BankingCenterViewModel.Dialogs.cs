/*
 * Runs the Banking Center's dialog flows: editing a pending row's payee, category or transfer
 * link, splitting, tagging, rules, bank connection setup, jumps to the import wizards, exports and
 * AI payee lookup. Most dialogs follow one pattern: a command builds a child view model wired to
 * callbacks or events, sets an open flag and raises IsAnyDialogOpen. A matching close method then
 * clears the flag, drops the child and forgets any targeted row. Category edits and saved splits
 * go through the mediator and then reload the selected account's rows, so the table shows what is
 * stored. Exports turn the visible Transactions rows into export rows, get a file path from the
 * view through delegate properties, write the file and open it with the shell.
 */
using System.Diagnostics;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Banking.Commands;
using RenlaRa.Application.Banking.DTOs;
using RenlaRa.Application.Banking.Interfaces;
using RenlaRa.Application.Banking.Queries;
using RenlaRa.Application.Banking.Services;
using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Application.Export.Interfaces;
using RenlaRa.Application.Tags.Commands.DeleteTag;
using RenlaRa.Application.Tags.Queries.GetAllTags;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.Services.Export;
using RenlaRa.Desktop.ViewModels.Common;
using RenlaRa.Desktop.ViewModels.Transactions;
using TransactionType = RenlaRa.Domain.Transactions.BusinessType;

namespace RenlaRa.Desktop.ViewModels.Banking;

/// <summary>
/// ViewModel for the Banking Center — filter tabs and a unified transaction table.
/// </summary>
public partial class BankingCenterViewModel : ViewModelBase, INavigationAware, ICacheableViewModel
{
    /// <summary>
    /// Handles the editor's save callback, so it is async void and must catch its own errors. It
    /// copies the editor values onto the row first, asks for confirmation only when a transfer is
    /// being reclassified, persists through the mediator and then reloads.
    /// </summary>
    private async void OnTransactionEditorSave(TransactionEditorViewModel editor)
    {
        if (_transactionForEdit == null)
        {
            _logger?.LogInformation("[BankingEditorSave] No transaction for edit — closing dialog");
            CloseTransactionEditorDialog();
            return;
        }

        _logger?.LogInformation(
            "[BankingEditorSave] TransactionId={TransactionId}, Payee={Payee}, WasReconciledAtOpen={WasReconciledAtOpen}, EditorStatus={EditorStatus}",
            _transactionForEdit.Id, _transactionForEdit.Description, editor.WasReconciledAtOpen, editor.Status);

        var row = _transactionForEdit;
        // Snapshot of every row field this method may overwrite, taken before any change so
        // RestoreRow can roll the row back on decline or failure.
        var original = (row.IsTransfer, row.EditableDescription, row.PayeeName, row.Memo, row.TransactionType,
            row.TransferAccountName, row.TransferAccountId, row.SelectedCategoryPath, row.SelectedCategoryId);
        // Becomes true only once the mediator call returns; the general catch uses it so a row
        // whose change was already stored is not rolled back.
        bool persisted = false;

        void RestoreRow()
        {
            row.IsTransfer = original.IsTransfer;
            row.EditableDescription = original.EditableDescription;
            row.PayeeName = original.PayeeName;
            row.Memo = original.Memo;
            row.TransactionType = original.TransactionType;
            row.TransferAccountName = original.TransferAccountName;
            row.TransferAccountId = original.TransferAccountId;
            row.SelectedCategoryPath = original.SelectedCategoryPath;
            row.SelectedCategoryId = original.SelectedCategoryId;
        }

        try
        {
            // Captured before the editor values are applied, because the branches below overwrite
            // IsTransfer.
            bool wasTransfer = _transactionForEdit.IsTransfer;

            // Map editor fields back onto the row
            _transactionForEdit.EditableDescription = editor.Payee;
            _transactionForEdit.PayeeName = editor.Payee;
            _transactionForEdit.Memo = editor.Memo;
            // The editor's business flag maps onto the two transaction types; anything not
            // business is stored as Personal.
            _transactionForEdit.TransactionType = editor.IsBusiness ? TransactionType.Business : TransactionType.Personal;

            // In transfer mode the category path becomes the target account name in brackets, for
            // example "[Savings]". The category id field holds the target account id.
            if (editor.IsTransfer)
            {
                // User switched to Transfer mode
                _transactionForEdit.IsTransfer = true;
                _transactionForEdit.TransferAccountName = editor.TransferAccountName;
                _transactionForEdit.TransferAccountId = editor.TransferTargetAccountId;
                _transactionForEdit.SelectedCategoryPath = $"[{editor.TransferAccountName}]";
                _transactionForEdit.SelectedCategoryId = editor.TransferTargetAccountId;
            }
            else if (!string.IsNullOrEmpty(editor.Category))
            {
                // User edited category path (may be same or different)
                _transactionForEdit.SelectedCategoryPath = editor.Category;
                _transactionForEdit.SelectedCategoryId = editor.SelectedCategoryId;
                // Reclassify: if was transfer, clear the transfer fields
                _transactionForEdit.IsTransfer = false;
                _transactionForEdit.TransferAccountName = null;
                _transactionForEdit.TransferAccountId = null;
            }

            // Detect transfer reclassification for transfer-anomaly gate
            if (wasTransfer && !_transactionForEdit.IsTransfer)
            {
                // Confirmation is only asked when the row came in as a transfer (imported or
                // detected), and declining closes the dialog without sending anything to the
                // database. The row's fields were already overwritten above, so they are restored
                // to the values captured when the save started.
                bool wasImportedTransfer = _transactionForEdit.WasImportedAsTransfer ||
                                            _transactionForEdit.IsDetectedTransfer;
                // Rows reclassified from a manual transfer skip the prompt and are saved directly.
                if (wasImportedTransfer)
                {
                    var confirmed = await ShowConfirmationAsync(
                        "Transfer Reclassification",
                        "This transaction was originally imported as a transfer. Changing it to a regular category will unlink the transfer pair. Continue?",
                        "Continue");
                    if (!confirmed)
                    {
                        RestoreRow();
                        CloseTransactionEditorDialog();
                        // The finally block still runs after this return and closes the dialog
                        // again; closing only resets fields, so doing it twice leaves the same
                        // state.
                        return;
                    }
                }
            }

            // A transfer is sent with a null category id and its account id; a categorised row is
            // sent with the category id and the TransferAccountId that was cleared to null above.
            await _mediator.Send(new UpdatePendingTransactionCategoryCommand(
                _transactionForEdit.Id,
                _transactionForEdit.IsTransfer ? null : _transactionForEdit.SelectedCategoryId,
                IsTransfer: _transactionForEdit.IsTransfer,
                TransferAccountId: _transactionForEdit.TransferAccountId));
            persisted = true;

            // Invalidate caches so other modules see the change
            _cacheInvalidationService?.InvalidateAll("BankingEditorSave");

            // Reload the view rows from DB to reflect persisted state
            if (SelectedAccount != null)
            {
                // An account id of Guid.Empty is passed as null, and any other id is passed
                // unchanged.
                var acctId = SelectedAccount.AccountId == Guid.Empty ? (Guid?)null : SelectedAccount.AccountId;
                await LoadTransactionsForAccountAsync(acctId);
            }
        }
        catch (RenlaRa.Application.Common.Exceptions.ConflictException ex)
        {
            // A ConflictException is shown to the user under a reconciled-transaction title. Any
            // other failure is logged and shown, the row is restored if nothing was saved, and the
            // dialog still closes in the finally block.
            ShowWarning(ex.Message, "Cannot Modify Reconciled Transaction");
            _logger?.LogWarning(ex, "Conflict saving transaction: {Message}", ex.Message);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to save transaction changes");
            if (!persisted)
                RestoreRow();
            ShowWarning($"Could not save transaction changes: {ex.Message}", "Save Failed");
        }
        finally
        {
            CloseTransactionEditorDialog();
        }
    }

    private void OnTransactionEditorCancel()
    {
        // Cancel writes nothing back, because the row was never touched while the editor was open.
        CloseTransactionEditorDialog();
    }

    /// <summary>
    /// Also used by the save path on every exit. IsAnyDialogOpen is raised by hand because setting
    /// the open flag alone does not announce it.
    /// </summary>
    private void CloseTransactionEditorDialog()
    {
        IsTransactionEditorDialogOpen = false;
        TransactionEditorViewModel = null;
        _transactionForEdit = null;
        OnPropertyChanged(nameof(IsAnyDialogOpen));
    }

    // ── Split editor command ──

    [RelayCommand]
    private async Task OpenSplitEditorAsync(PendingTransactionRowViewModel transaction)
    {
        // Split editor requires a real (non-pending) transaction — pending transactions have no DB splits
        if (!transaction.IsImportedTransaction)
        {
            // Pending rows get a message instead of a dialog, and no split editor is created.
            InfoMessage = "To split this bank transaction, accept it first, then edit it in the transaction register.";
            return;
        }

        // Falls back to a no-op logger when no factory was injected, so the split editor always
        // receives a logger.
        var logger = _loggerFactory?.CreateLogger<BankingSplitEditorViewModel>()
            ?? Microsoft.Extensions.Logging.Abstractions.NullLogger<BankingSplitEditorViewModel>.Instance;

        // A fresh editor is built each time. Its CloseRequested handler is detached again in
        // OnSplitEditorClosed, so closed editors do not keep calling back.
        SplitEditorViewModel = new BankingSplitEditorViewModel(_mediator, logger);
        SplitEditorViewModel.CloseRequested += OnSplitEditorClosed;

        // Initialisation completes before the open flag is set, so the dialog first appears
        // already filled with the row's id, amount and current splits.
        await SplitEditorViewModel.InitializeAsync(
            transaction.Id,
            transaction.Description,
            transaction.Date,
            transaction.Amount,
            transaction.Splits);

        IsSplitEditorDialogOpen = true;
        OnPropertyChanged(nameof(IsAnyDialogOpen));
    }

    /// <summary>
    /// Event handler for the split editor's close. The bool says whether splits were saved, and the
    /// rows are reloaded only in that case and only when an account is selected.
    /// </summary>
    private async void OnSplitEditorClosed(object? sender, bool saved)
    {
        IsSplitEditorDialogOpen = false;
        if (SplitEditorViewModel != null)
            SplitEditorViewModel.CloseRequested -= OnSplitEditorClosed;
        SplitEditorViewModel = null;

        if (saved && SelectedAccount != null)
        {
            await LoadTransactionsForAccountAsync(
                SelectedAccount.AccountId == Guid.Empty ? null : SelectedAccount.AccountId);
        }

        OnPropertyChanged(nameof(IsAnyDialogOpen));
    }

    // ── Tags editor ──

    [RelayCommand]
    private void OpenTagsEditor(PendingTransactionRowViewModel transaction)
    {
        // The row is remembered here so OnTagsSaved knows which transaction to update;
        // CloseTagsDialog clears it.
        _transactionForTagsEdit = transaction;
        // Three callbacks are wired in: save, cancel and delete tag. Delete is the only one that
        // can prompt and call the database.
        TagsEditorViewModel = new TagsEditorViewModel(OnTagsSaved, OnTagsCancelled, OnTagDeletedAsync);
        TagsEditorViewModel.Open(transaction.Description, transaction.Tags, GetAllAvailableTags());
        IsTagsDialogOpen = true;
        OnPropertyChanged(nameof(IsAnyDialogOpen));
    }

    /// <summary>
    /// Permanently deletes a tag after user confirmation. Returns true when deleted.
    /// </summary>
    private async Task<bool> OnTagDeletedAsync(string tagName)
    {
        // Blank names return false before any prompt.
        if (string.IsNullOrWhiteSpace(tagName)) return false;

        var confirmed = await ShowConfirmationAsync(
            "Delete Tag",
            $"Permanently delete the tag \"{tagName}\" from every transaction in the system?\n\nThis cannot be undone.",
            "Delete");
        if (!confirmed) return false;

        // Resolve tag by name to its Id
        var allTags = await _mediator.Send(new GetAllTagsQuery());
        // The name is matched case-insensitively, so "travel" finds a tag stored as "Travel". If
        // no tag matches, the method returns false and nothing is deleted.
        var tag = allTags.FirstOrDefault(t => string.Equals(t.Name, tagName, StringComparison.OrdinalIgnoreCase));
        if (tag is null) return false;

        try
        {
            await _mediator.Send(new DeleteTagCommand(tag.Id));
        }
        catch (Exception ex)
        {
            // Failures are logged and reported as false, so the picker keeps the tag.
            _logger?.LogWarning(ex, "Failed to delete tag {TagName}", tagName);
            return false;
        }

        // Drop the tag from the local picker so the dialog reflects the change panel-wide
        AvailableTags.Remove(tagName);
        return true;
    }

    /// <summary>
    /// The row is updated locally at once, persistence starts without being awaited, and the dialog
    /// closes right away.
    /// </summary>
    private void OnTagsSaved(List<string> tags)
    {
        if (_transactionForTagsEdit != null)
        {
            _transactionForTagsEdit.SetTags(tags);
            // Discarded task: PersistTagsAsync catches and logs its own errors, so a failed save
            // only shows in the log while the row keeps the new tags.
            _ = PersistTagsAsync(_transactionForTagsEdit.Id, tags);
        }
        CloseTagsDialog();
    }

    private async Task PersistTagsAsync(Guid transactionId, List<string> tags)
    {
        try
        {
            // The request sets only TagNames; the transaction is identified by transactionId.
            var command = new RenlaRa.Application.Transactions.Commands.UpdateTransaction.UpdateTransactionCommand(
                transactionId,
                new RenlaRa.Application.Transactions.DTOs.UpdateTransactionRequest
                {
                    TagNames = tags
                });
            await _mediator.Send(command);
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "Failed to persist tags for transaction {TransactionId}", transactionId);
        }
    }

    private void OnTagsCancelled()
    {
        CloseTagsDialog();
    }

    /// <summary>
    /// Shared by save and cancel, so both leave the dialog state and the target row cleared.
    /// </summary>
    private void CloseTagsDialog()
    {
        IsTagsDialogOpen = false;
        TagsEditorViewModel = null;
        _transactionForTagsEdit = null;
        OnPropertyChanged(nameof(IsAnyDialogOpen));
    }

    /// <summary>
    /// Merges the panel's known tags with every tag on loaded transactions. The set ignores case,
    /// so "Travel" and "travel" appear once, in the spelling seen first, then the result is sorted.
    /// </summary>
    private IEnumerable<string> GetAllAvailableTags()
    {
        var tags = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // Include tags already known to the panel
        foreach (var t in AvailableTags)
            tags.Add(t);
        // Also include tags from known transactions
        foreach (var t in _allTransactions)
            foreach (var tag in t.Tags)
                tags.Add(tag);
        return tags.OrderBy(t => t);
    }

    // ── Rules dialog ──

    [RelayCommand]
    private void OpenRules()
    {
        // The rules dialog closes itself through the OnClose callback. Unlike the other dialogs,
        // its open and close do not raise IsAnyDialogOpen.
        RulesDialogViewModel = new RulesManagerViewModel(_mediator, _cacheInvalidationService)
        {
            OnClose = CloseRulesDialog
        };
        IsRulesDialogOpen = true;
    }

    private void CloseRulesDialog()
    {
        IsRulesDialogOpen = false;
        RulesDialogViewModel = null;
    }

    // ── Bank setup dialog ──

    [RelayCommand]
    private void OpenBankSetup()
    {
        // If the sync service, connection factory or scoped mediator is missing, the command does
        // nothing and no message is shown.
        if (_bankSyncService != null && _bankConnectionFactory != null && _scopedMediator != null)
        {
            // The settings and encryption services let the wizard keep the SimpleFIN access URL
            // for later updates.
            BankSetupWizard = new RenlaRa.Desktop.ViewModels.BankSync.BankSetupWizardViewModel(
                _bankSyncService, _bankConnectionFactory, _scopedMediator, _settingsService, _encryptionService);
            // Both handlers are detached in CloseBankSetup, which completion and cancel each call.
            BankSetupWizard.WizardCompleted += OnBankSetupCompleted;
            BankSetupWizard.WizardCancelled += OnBankSetupCancelled;
            IsBankSetupOpen = true;
            OnPropertyChanged(nameof(IsAnyDialogOpen));
        }
    }

    /// <summary>
    /// Closes the wizard before reloading, so the overlay is gone while the data refreshes.
    /// </summary>
    private async void OnBankSetupCompleted(object? sender, EventArgs e)
    {
        CloseBankSetup();
        await LoadDataAsync();
    }

    private void OnBankSetupCancelled(object? sender, EventArgs e)
    {
        CloseBankSetup();
    }

    [RelayCommand]
    private void CloseBankSetup()
    {
        if (BankSetupWizard != null)
        {
            BankSetupWizard.WizardCompleted -= OnBankSetupCompleted;
            BankSetupWizard.WizardCancelled -= OnBankSetupCancelled;
        }
        BankSetupWizard = null;
        IsBankSetupOpen = false;
        OnPropertyChanged(nameof(IsAnyDialogOpen));
    }

    // ── Import from file dialog ─────────────────────────────

    [RelayCommand]
    private void OpenImportFromFile()
    {
        // Leaves this view for the import wizard and passes no parameter.
        _navigationService.NavigateTo(
            typeof(RenlaRa.Desktop.ViewModels.Import.ImportWizardViewModel), null);
    }

    // ── QBO Migration wizard ─────────────────────────────

    [RelayCommand]
    private void OpenQboMigration()
    {
        // Reset cached view-model so each entry into the wizard starts clean.
        _navigationService.ClearCache<RenlaRa.Desktop.ViewModels.Import.QboMigration.QboMigrationWizardViewModel>();
        // The cache is cleared before navigating, so the navigation builds a new wizard view model
        // instead of reusing the cached one.
        _navigationService.NavigateTo("QboMigration", null);
    }

    // ── Custom Import picker dialog ──

    [RelayCommand]
    private void CloseImportDialog()
    {
        // Only hides the picker; nothing else is held for this dialog.
        IsImportDialogOpen = false;
        OnPropertyChanged(nameof(IsAnyDialogOpen));
    }

    // ── Export to CSV/PDF/Excel ──

    /// <summary>Function set by the View code-behind to show SaveFileDialog.</summary>
    public Func<string, string, Task<string?>>? RequestExportFilePath { get; set; }

    /// <summary>Function to show custom export dialog: accepts data source + transaction count returns config.</summary>
    public Func<IExportDataSource, int, Task<RenlaRa.Application.Export.Models.ExportConfiguration?>>? RequestCustomExport { get; set; }

    /// <summary>
    /// The three fixed-format export commands differ only in the format string passed to
    /// ExportAsync.
    /// </summary>
    [RelayCommand]
    private Task ExportToCsvAsync() => ExportAsync("csv");

    [RelayCommand]
    private Task ExportToPdfAsync() => ExportAsync("pdf");

    [RelayCommand]
    private Task ExportToXlsxAsync() => ExportAsync("xlsx");

    [RelayCommand]
    private async Task CustomExportAsync()
    {
        try
        {
            // Returns without any message when the view has not supplied both dialog delegates or
            // when no rows are visible.
            if (RequestCustomExport == null || RequestExportFilePath == null || Transactions.Count == 0)
                return;

            var title = BuildExportTitle();
            var dataSource = new TransactionExportDataSource(title);

            // Show the picker dialog — user configures fields, grouping, format
            var config = await RequestCustomExport(dataSource, Transactions.Count);
            // A null configuration means the user dismissed the picker.
            if (config is null)
                return;

            // Convert view rows into ExportRow for the service
            var exportRows = Transactions.Select(t => new RenlaRa.Application.Export.Models.ExportRow
            {
                Values = new Dictionary<string, object?>
                {
                    ["Date"] = t.Date.ToDateTime(TimeOnly.MinValue),
                    ["CheckNumber"] = null,
                    ["Account"] = t.AccountName,
                    ["Payee"] = t.DisplayDescription,
                    ["Category"] = t.CategoryDisplay,
                    ["Memo"] = t.Memo,
                    ["Amount"] = t.Amount,
                    ["Tags"] = t.HasTags ? t.TagsDisplay : null,
                    ["Balance"] = null,
                    ["Type"] = t.Amount >= 0 ? "Income" : "Expense",
                    ["Status"] = t.Status.ToString()
                }
            }).ToList();

            var grouping = new RenlaRa.Application.Export.Services.ExportGroupingService();
            var grouped = grouping.GroupRows(exportRows, config.GroupLevels);

            // Running balances are computed over the grouped rows only when the configuration asks
            // for them, optionally restarting in each group.
            if (config.ShowRunningBalance)
                ExportLayoutHelper.ComputeRunningBalance(grouped, config.ResetBalancePerGroup);

            // Any format value not listed falls back to PDF.
            var format = config.Format switch
            {
                RenlaRa.Application.Export.Models.ExportFormat.Pdf => "pdf",
                RenlaRa.Application.Export.Models.ExportFormat.Excel => "xlsx",
                RenlaRa.Application.Export.Models.ExportFormat.Csv => "csv",
                _ => "pdf"
            };
            // The name carries the date and time to the second, which the standard export's
            // date-only name does not.
            var baseName = $"{BuildExportFilePrefix()}-Custom-{DateTime.Now:yyyyMMdd-HHmmss}";
            // Sanitize the base name: Windows disallows these chars in file names.
            baseName = string.Join("_", baseName.Split(Path.GetInvalidFileNameChars()));
            var filePath = await RequestExportFilePath(baseName, format);
            // An empty or null path means the save dialog was cancelled, and nothing is written.
            if (string.IsNullOrEmpty(filePath))
                return;

            await TransactionExportWriter.WriteGroupedAsync(grouped, config, dataSource.AvailableFields, title, filePath);

            _logger?.LogInformation("[BankingCenter] Custom export saved to {FilePath}", filePath);
            _notificationService?.ShowSuccess(
                $"Custom export saved to {Path.GetFileName(filePath)}", "Export Complete");
            // UseShellExecute lets the operating system open the file in the program linked to its
            // extension.
            Process.Start(new ProcessStartInfo(filePath) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[BankingCenter] Failed to create custom export");
            _notificationService?.ShowError(
                $"Custom export failed: {ex.Message}", "Export Failed");
        }
    }

    private async Task ExportAsync(string format)
    {
        // Also returns silently when no export service was injected.
        if (RequestExportFilePath == null || Transactions.Count == 0 || _exportService == null)
            return;

        // Name example with no account column, selected account "Checking" and the For Review tab:
        // "Banking_Checking_ForReview_" followed by the yyyyMMdd date.
        var timestamp = DateTime.Now.ToString("yyyyMMdd");
        var baseName = BuildExportFilePrefix() + "_" + timestamp;
        baseName = string.Join("_", baseName.Split(Path.GetInvalidFileNameChars()));

        // Show save-file dialog via View code-behind (requires IStorageProvider)
        var filePath = await RequestExportFilePath(baseName, format);
        if (string.IsNullOrEmpty(filePath))
            return;

        // Only building and writing are inside this try; the path request above sits outside it.
        try
        {
            var exportData = BuildExportData();
            await TransactionExportWriter.WriteStandardAsync(_exportService, exportData, format, filePath);

            _logger?.LogInformation("[BankingCenter] Exported {Count} transactions to {Format}: {Path}", exportData.Rows.Count, format.ToUpperInvariant(), filePath);
            _notificationService?.ShowSuccess(
                $"Exported {exportData.Rows.Count} transactions to {format.ToUpperInvariant()}.", "Export Complete");

            // Open the file in default app
            Process.Start(new ProcessStartInfo(filePath) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[BankingCenter] Failed to export transactions to {Format}", format);
            _notificationService?.ShowError(
                $"Could not export to {format.ToUpperInvariant()}: {ex.Message}", "Export Failed");
        }
    }

    private TransactionExportData BuildExportData()
    {
        // The subtitle is filled only when both ends of the date range are set; otherwise it stays
        // empty.
        var (fromDate, toDate) = GetDateRange();
        var subtitle = "";
        if (fromDate.HasValue && toDate.HasValue)
            subtitle = $"{fromDate.Value:d} — {toDate.Value:d}";

        var rows = Transactions.Select(t => new TransactionExportRow
        {
            Date = t.Date.ToDateTime(TimeOnly.MinValue),
            CheckNumber = null,
            AccountName = t.AccountName,
            Payee = t.DisplayDescription,
            Category = t.CategoryDisplay,
            Memo = t.Memo,
            Amount = t.Amount,
            RunningBalance = null
        }).ToList();

        // Standard exports always use a single Amount column and no balance column; the account
        // and memo columns follow the current table settings.
        return new TransactionExportData
        {
            Rows = rows,
            Title = BuildExportTitle(),
            Subtitle = subtitle,
            ShowAccountColumn = ShowAccountColumn,
            ShowMemoColumn = ShowMemoColumn,
            UseDebitCreditMode = false,
            ShowBalanceColumn = false,
        };
    }

    private string BuildExportTitle()
    {
        // "All Accounts" is used whenever the account column is visible or no account name is
        // selected. For example, with that column hidden, "Checking" selected and For Review
        // active, the title is "Banking — Checking (For Review)".
        var account = ShowAccountColumn || string.IsNullOrEmpty(SelectedAccount?.AccountName)
            ? "All Accounts"
            : SelectedAccount!.AccountName;
        return $"Banking — {account} ({CurrentTabLabel})";
    }

    private string BuildExportFilePrefix()
    {
        var account = ShowAccountColumn || string.IsNullOrEmpty(SelectedAccount?.AccountName)
            ? "AllAccounts"
            : SelectedAccount!.AccountName;
        // Spaces are removed from the tab label, so "Partial Match" becomes "PartialMatch" in the
        // file name.
        return $"Banking_{account}_{CurrentTabLabel.Replace(" ", "")}";
    }

    private string CurrentTabLabel
    {
        // The flags are checked in a fixed order and the first true one wins, so if both
        // ShowExcluded and ShowMatched are set the label is "Excluded". With no flag set it is
        // "All".
        get
        {
            if (ShowExcluded) return "Excluded";
            if (ShowMatched) return "Matched";
            if (ShowPartialMatch) return "Partial Match";
            if (ShowForReview) return "For Review";
            return "All";
        }
    }

    // ── Payee Lookup ──

    [RelayCommand]
    private async Task LookupPayeeAsync(PendingTransactionRowViewModel? transaction)
    {
        // Without an AI service the command does nothing.
        if (transaction is null || _chatAIService is null) return;

        var description = transaction.EditableDescription ?? transaction.Description;
        if (string.IsNullOrWhiteSpace(description)) return;

        // Split line: Description=parent payee, Memo=memo text.
        // Use memo for lookup (describes the specific line); pass parent context.
        string? parentDescription = null;
        // For a split line with a memo, the memo is what gets looked up. The parent's memo, or the
        // row description when that is null, is passed as context.
        if (transaction.IsSplitLineDisplay && !string.IsNullOrWhiteSpace(transaction.Memo))
        {
            parentDescription = transaction.ParentTransaction?.Memo ?? description;
            description = transaction.Memo!;
        }

        var vm = new PayeeLookupDialogViewModel(_chatAIService, _mediator,
            description, transaction.Memo, parentDescription);

        // Applying a category from the dialog writes straight onto the row and marks its source as
        // AI; nothing is persisted here.
        vm.OnCategoryApplied = (categoryId, categoryPath) =>
        {
            transaction.SelectedCategoryId = categoryId;
            transaction.SelectedCategoryPath = categoryPath;
            transaction.CategorySource = "AI";
        };

        var dialog = new Views.Banking.PayeeLookupDialog
        {
            DataContext = vm
        };

        // Provider queries start before the dialog is shown and are not awaited, so results can
        // arrive while it is open.
        _ = vm.QueryAllProvidersAsync();

        // The main window is used as owner so the dialog is modal. Without a classic desktop
        // lifetime or main window it opens non-modal, and the method returns without waiting.
        var owner = (Avalonia.Application.Current?.ApplicationLifetime as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime);
        var ownerWindow = owner?.MainWindow;
        if (ownerWindow is not null)
            await dialog.ShowDialog(ownerWindow);
        else
            dialog.Show();
    }
}
