/*
 * Command handlers for the banking center screen: clearing filters, bulk and single actions on
 * pending transactions, editor and setup dialogs, file import, export, AI payee lookup, account
 * switching and recycle-bin actions. Most mutating commands follow one sequence:
 * SetProcessing(true, message), send a request through _mediator, SetStage("Refreshing..."), await
 * RefreshAsync to reload the rows, clear row selection after batch actions, queue a toast, and
 * call SetProcessing(false) in finally so the busy state is cleared even when a step throws.
 * Transfer-match commands first collect the user's choice from one review dialog per transaction,
 * and only then confirm the ids. They pass the chosen candidates and the confirmed id list to
 * BuildBatchLinkCommands and ApplyBulkLinksAndLearnAsync. The toolkit's [RelayCommand] source
 * generator exposes each method as a bindable command property, with async Task methods becoming
 * async commands.
 */
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Application.Banking.Commands;
using RenlaRa.Application.Banking.DTOs;
using RenlaRa.Application.Banking.Queries;
using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Application.Import.Commands;
using RenlaRa.Application.Import.Services;
using RenlaRa.Application.Tags.DTOs;
using RenlaRa.Desktop.Dialogs;
using RenlaRa.Desktop.Messages;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.Services.Export;
using RenlaRa.Desktop.ViewModels;
using RenlaRa.Desktop.ViewModels.Banking.AutoImport;
using RenlaRa.Desktop.ViewModels.BankSync;
using RenlaRa.Application.Common;
using RenlaRa.Application.Payees.DTOs;

namespace RenlaRa.Desktop.ViewModels.Banking;

public partial class BankingCenterViewModel : ViewModelBase, INavigationAware, ICacheableViewModel
{
    /// <summary>
    /// Resets the category search text to an empty string rather than null, so code reading
    /// CategorySearch gets a non-null string after a clear.
    /// </summary>
    [RelayCommand]
    private void ClearCategorySearch() => CategorySearch = "";

    /// <summary>
    /// Resets the amount search text to an empty string, matching how the category search is
    /// cleared.
    /// </summary>
    [RelayCommand]
    private void ClearAmountSearch() => AmountSearch = "";

    /// <summary>
    /// Clears date filtering by selecting the "All" preset rather than nulling the preset, so
    /// SelectedDatePreset always holds a preset name.
    /// </summary>
    [RelayCommand]
    private void ClearDateFilter() => SelectedDatePreset = "All";

    /// <summary>
    /// Delegates the reset of every filter to the accounts table instead of clearing each search
    /// property here.
    /// </summary>
    [RelayCommand]
    private void ClearAllFilters() => AccountsTable.ClearFilters();

    // === Bulk Actions ===

    [RelayCommand]
    private async Task AcceptAllCategorizedAsync()
    {
        // Only rows in the Categorized state are accepted; rows that are Matched or in other
        // states are left untouched by this bulk action.
        var categorizedTxns = Transactions.Where(t => t.State == PendingTransactionState.Categorized).ToList();
        // With nothing categorized, the method returns before SetProcessing, so no busy state or
        // toast appears.
        if (categorizedTxns.Count == 0) return;

        // The count goes into the status text, for example "Accepting 12 categorized
        // transactions...".
        SetProcessing(true, $"Accepting {categorizedTxns.Count} categorized transactions...");
        try
        {
            var ids = categorizedTxns.Select(t => t.Id).ToList();
            SetStage("Applying categories...");

            // One confirm request carries every id, so the handler decides per id which succeed
            // and reports them back in ConfirmedIds.
            var cmd = new ConfirmPendingTransactionsCommand(ids);
            var result = await _mediator.Send(cmd);
            // AutoRuleIds lists rules produced while confirming; only a non-empty list starts the
            // rule-matching statistics step and its extra stage message.
            if (result.AutoRuleIds.Count > 0)
            {
                SetStage("Auto-categorizing by description...");
                TriggerRuleMatchingStatistics(result.AutoRuleIds);
            }

            SetStage("Refreshing...");
            // ReSharper disable once MethodHasAsyncOverload
            await RefreshAsync();
            // The refresh rebuilds the rows, and selection flags are then cleared on every row so
            // no stale checkbox survives the bulk action.
            Transactions.ForEach(t => t.IsSelected = false);

            // Failures are the ids sent minus the ids confirmed; with 10 sent and 8 confirmed the
            // toast reads "8 accepted, 2 failed" and also receives the failure count.
            var failedCount = ids.Count - result.ConfirmedIds.Count;
            if (failedCount > 0)
            {
                ((App)Avalonia.Application.Current!).QueueToast(
                    $"{result.ConfirmedIds.Count} accepted, {failedCount} failed",
                    failedCount);
            }
            else
            {
                ((App)Avalonia.Application.Current!).QueueToast(
                    $"{result.ConfirmedIds.Count} transaction{(result.ConfirmedIds.Count == 1 ? "" : "s")} accepted");
            }
        }
        catch (Exception ex)
        {
            ((App)Avalonia.Application.Current!).QueueToast("Accept categorized failed", ex);
        }
        finally
        {
            // Runs on success, handled exception and early-exit alike after processing started, so
            // the busy overlay is always cleared.
            SetProcessing(false);
        }
    }

    [RelayCommand]
    private async Task AcceptAllHighConfidenceMatchesAsync()
    {
        // Candidates for this bulk action are rows in the Matched state, each carrying its own
        // list of transfer match candidates.
        var matchedTxns = Transactions.Where(t => t.State == PendingTransactionState.Matched).ToList();
        if (matchedTxns.Count == 0) return;

        // Collect all review results before executing
        var reviewData = new List<(PendingTransactionRowViewModel txn, IReadOnlyList<TransferMatchCandidateDto> candidates)>();
        // Dialogs are shown one at a time and awaited in turn, and no command is sent until the
        // user has answered every one; cancelling a dialog only skips that transaction.
        foreach (var txn in matchedTxns)
        {
            // Builds the dialog's selectable list from the match candidates, preselecting the
            // first candidate (index 0) so confirming without a change accepts the top match.
            var selectableCandidates = txn.MatchCandidates
                .Select((c, i) => new SelectableMatchCandidate(c.TargetTransactionId, c.Payee, c.TargetAccountName, c.TransactionDate, c.Amount, i == 0))
                .ToList();

            var reviewItem = new BatchTransferReviewItem(txn.Payee, txn.DisplayAmount, txn.Date, txn.Id, selectableCandidates);

            // Each dialog receives a single-item array, so the user reviews one transaction per
            // dialog rather than one combined list.
            var result = await _dialogViewModel.ShowTransferReviewDialogAsync(
                "Review Transfer Matches",
                null,
                new[] { reviewItem });

            // A null result or an unconfirmed result drops this transaction from reviewData, so it
            // is neither accepted nor linked below.
            if (result?.IsConfirmed == true)
            {
                // Looks the chosen id up in the row's own candidate list; it is null when the
                // dialog returned an id not in that list.
                var candidate = txn.MatchCandidates.FirstOrDefault(c => c.TargetTransactionId == result.SelectedTransactionId);
                var rule = txn.Rule;
                // When the row's rule is limited to an owner, the owner id is turned into that
                // owner's name for the rule comparison; an unknown owner id gives a null filter.
                var ownerFilter = rule?.MatchingOwnerId != null ? Owners.FirstOrDefault(o => o.Id == rule.MatchingOwnerId)?.Name : null;

                // True only when the row has a rule and TransferMatch.RuleMatchesCandidate accepts
                // the chosen candidate's account name, date and amount against the rule's pattern,
                // owner name, amount and transfer amount.
                bool matchesRule = rule != null
                    && TransferMatch.RuleMatchesCandidate(rule.SourceAccountNamePattern, ownerFilter, rule.Amount,
                        candidate?.TargetAccountName, candidate?.TransactionDate, candidate?.Amount, rule.TransferAmount);

                // A rule match stores just the found candidate. Otherwise the list is built from
                // the dialog's SelectedCandidate, or a placeholder DTO holding only the selected
                // id with zero amounts, then nulls are removed and duplicates collapsed: a
                // non-null SelectedCandidate appears twice and Distinct leaves one entry, while a
                // null one leaves only the placeholder.
                reviewData.Add((txn, matchesRule
                    ? [candidate!]
                    : new[] { result.SelectedCandidate ?? new TransferMatchCandidateDto(result.SelectedTransactionId, 0, null, null, null, 0m), result.SelectedCandidate! }.Where(c => c != null).Distinct().ToList()));
            }
        }

        // If every dialog was cancelled there is nothing to accept, and the method returns before
        // any busy state is shown.
        if (reviewData.Count == 0) return;

        var bulkIds = reviewData.Select(r => r.txn.Id).ToList();
        SetProcessing(true, $"Accepting {bulkIds.Count} bulk matches...");

        try
        {
            SetStage("Applying matches...");
            // Sends only the reviewed transaction ids, scoped to the account currently selected.
            var cmd = new AcceptAllPendingTransactionsCommand
            {
                TransactionIds = bulkIds,
                BankAccountId = SelectedAccountId
            };
            var result = await _mediator.Send(cmd);
            // From here on bulkIds holds only the ids the handler reported as confirmed, and both
            // the link step and the toast count use that narrowed list.
            bulkIds = result.ConfirmedIds.ToList();

            // An empty id map is passed to BuildBatchLinkCommands together with the confirmed ids,
            // and the same empty map and id list go to ApplyBulkLinksAndLearnAsync.
            var linkCommands = BuildBatchLinkCommands(reviewData, new Dictionary<Guid, Guid>(), bulkIds);

            await ApplyBulkLinksAndLearnAsync(
                linkCommands,
                reviewData.Select(r => r.txn),
                new Dictionary<Guid, Guid>(),
                bulkIds);

            SetStage("Refreshing...");
            // ReSharper disable once MethodHasAsyncOverload
            await RefreshAsync();
            ((App)Avalonia.Application.Current!).QueueToast(
                $"{bulkIds.Count} transaction{(bulkIds.Count == 1 ? "" : "s")} accepted");
        }
        catch (Exception ex)
        {
            ((App)Avalonia.Application.Current!).QueueToast("Bulk accept failed", ex);
        }
        finally
        {
            SetProcessing(false);
        }
    }

    // === Transaction Actions ===

    [RelayCommand]
    private async Task OpenTransactionEditorAsync(PendingTransactionRowViewModel? txn)
    {
        // A null argument, as when the command is invoked without a parameter, falls back to the
        // currently selected row; with neither, the command does nothing.
        txn ??= SelectedTransaction;
        if (txn == null) return;

        // The editor is opened by transaction id in the context of the selected account.
        var result = await _dialogViewModel.ShowTransactionEditorDialogAsync(txn.Id, SelectedAccountId);
        // Only a Deleted action triggers a reload and closes the inline editor; other outcomes
        // leave the list as it was.
        if (result is { Action: TxnEditorAction.Deleted })
        {
            // ReSharper disable once MethodHasAsyncOverload
            await RefreshAsync();
            CloseTransactionEditor();
        }
    }

    [RelayCommand]
    private async Task OpenAmazonMatchEditorAsync(PendingTransactionRowViewModel? txn)
    {
        // Uses the same fallback as the other editors: the passed row, else the selected row, else
        // nothing happens.
        txn ??= SelectedTransaction;
        if (txn == null) return;

        var result = await _dialogViewModel.ShowAmazonMatchDialogAsync(txn.Id);
        // A confirmed Amazon match reloads the rows, then closes the inline transaction editor.
        if (result.IsConfirmed)
        {
            await RefreshAsync();
            CloseTransactionEditor();
        }
    }

    [RelayCommand]
    private async Task OpenSplitEditorAsync(PendingTransactionRowViewModel? txn)
    {
        txn ??= SelectedTransaction;
        if (txn == null) return;

        // Only splits owned by an id in OwnerIds are passed to the dialog; the account name is
        // looked up from Accounts and is null when the account is not listed.
        var splits = txn.Splits
            .Where(s => OwnerIds.Contains(s.OwnerId))
            .Select(s => new SplitEditorSplitItem
            {
                Id = s.Id,
                AccountId = s.AccountId,
                AccountName = Accounts.FirstOrDefault(a => a.Id == s.AccountId)?.Name,
                FundingAccountId = s.FundingAccountId,
                OwnerId = s.OwnerId,
                Amount = s.Amount,
                Memo = s.Memo
            })
            .ToList();

        // The dialog works against the row's displayed amount and the currently selected account.
        var result = await _dialogViewModel.ShowSplitEditorDialogAsync(
            txn.DisplayAmount, splits, SelectedAccountId);

        // The pattern check treats a null result like a cancel, so nothing is reloaded unless the
        // user confirmed.
        if (result is { IsConfirmed: true })
        {
            // ReSharper disable once MethodHasAsyncOverload
            await RefreshAsync();
            CloseTransactionEditor();
        }
    }

    [RelayCommand]
    private void OpenTagsEditor(PendingTransactionRowViewModel? txn)
    {
        txn ??= SelectedTransaction;
        // The null-conditional assignment sets the inline tag-editing flag only when a row was
        // resolved; with no row it does nothing.
        txn?.IsInlineEditingTags = true;
    }

    // === Rule/Account Dialogs ===

    [RelayCommand]
    private void OpenRules()
    {
        // Opening the rules dialog is driven entirely by this bound flag; no data is loaded here.
        IsRulesDialogOpen = true;
    }

    // === Bank Setup Dialog ===

    [RelayCommand]
    private void OpenBankSetup()
    {
        // The bank setup dialog is shown through a bound flag that CloseBankSetup and
        // GoToBankSettings set back to false.
        IsBankSetupDialogOpen = true;
    }

    [RelayCommand]
    private void CloseBankSetup()
    {
        IsBankSetupDialogOpen = false;
    }

    // === Import Actions ===

    [RelayCommand]
    private async void OpenImportFromFile()
    {
        // A single filter entry lists every accepted bank file extension, from CSV and OFX-family
        // formats through MT940 and CAMT/XML.
        var files = await _windowService.OpenFileDialogAsync(
        [
            new("Bank Files", "*.csv", "*.ofx", "*.qfx", "*.qbo", "*.ofc", "*.mt940", "*.sta", "*.chg", "*.camt", "*.xml")
        ]);

        // An empty array means the picker was dismissed, and nothing is imported.
        if (files.Length == 0) return;

        // Only the first chosen path is imported, even if the picker returned several.
        await ImportFilePathAsync(files[0]);
    }

    [RelayCommand]
    private void OpenQboMigration()
    {
        // Opens the import wizard fresh: any earlier info message is cleared and the wizard is
        // reset to its first, drop-file step.
        IsImportDialogOpen = true;
        InfoMessage = null;
        ImportStep = ImportWizardStep.DropFile;
    }

    [RelayCommand]
    private void CloseImportDialog()
    {
        IsImportDialogOpen = false;
    }

    // === Export Actions ===

    [RelayCommand]
    private async Task ExportToCsvAsync()
    {
        // Export needs both loaded rows and a selected account; otherwise the command returns
        // silently.
        if (Transactions.Count == 0 || SelectedAccount == null) return;

        // The date range shown in the export header comes from the table's current date filter,
        // not from the dates found in the rows.
        var dateRange = AccountsTable.GetCurrentDateRange();
        // Rows come from the loaded Transactions in their current order. Payee falls back to
        // OriginalPayee, the account name falls back from DisplayName to Name to "", and DateOnly
        // bounds become midnight DateTime values, with open bounds left null.
        var request = new TransactionExportRequest
        {
            Rows = Transactions.Select(t => new TransactionExportRow
            {
                Date = t.TransactionDate,
                Payee = t.Payee ?? t.OriginalPayee,
                Category = t.CategoryName,
                Memo = t.DisplayMemo,
                Amount = t.DisplayAmount,
                Balance = t.Running
            }).ToList(),
            AccountName = SelectedAccount!.DisplayName ?? SelectedAccount.Name ?? "",
            AccountNumber = SelectedAccount.MaskedAccountNumber,
            AccountType = SelectedAccount.Type,
            DateRangeStart = dateRange.Start?.ToDateTime(TimeOnly.MinValue),
            DateRangeEnd = dateRange.End?.ToDateTime(TimeOnly.MinValue),
            TotalTransactions = Transactions.Count
        };

        // The export service chooses the output file and reports the outcome as a result object
        // rather than throwing.
        var result = await _exportService.ExportCsvAsync(request);

        // The success toast shows only the file name, not the full path; a failure without an
        // ErrorMessage produces no toast at all.
        if (result.Success && result.FilePath != null)
        {
            ((App)Avalonia.Application.Current!).QueueToast($"Exported to {Path.GetFileName(result.FilePath)}");
        }
        else if (result.ErrorMessage != null)
        {
            ((App)Avalonia.Application.Current!).QueueToast("Export failed", new Exception(result.ErrorMessage));
        }
    }

    [RelayCommand]
    private async Task ExportToPdfAsync()
    {
        // Same guard, request shape and toast handling as the CSV export; only the service call
        // differs.
        if (Transactions.Count == 0 || SelectedAccount == null) return;

        var dateRange = AccountsTable.GetCurrentDateRange();
        var request = new TransactionExportRequest
        {
            Rows = Transactions.Select(t => new TransactionExportRow
            {
                Date = t.TransactionDate,
                Payee = t.Payee ?? t.OriginalPayee,
                Category = t.CategoryName,
                Memo = t.DisplayMemo,
                Amount = t.DisplayAmount,
                Balance = t.Running
            }).ToList(),
            AccountName = SelectedAccount!.DisplayName ?? SelectedAccount.Name ?? "",
            AccountNumber = SelectedAccount.MaskedAccountNumber,
            AccountType = SelectedAccount.Type,
            DateRangeStart = dateRange.Start?.ToDateTime(TimeOnly.MinValue),
            DateRangeEnd = dateRange.End?.ToDateTime(TimeOnly.MinValue),
            TotalTransactions = Transactions.Count
        };

        // The PDF variant of the export, reported back in the same result shape as the CSV export.
        var result = await _exportService.ExportPdfAsync(request);

        if (result.Success && result.FilePath != null)
        {
            ((App)Avalonia.Application.Current!).QueueToast($"Exported to {Path.GetFileName(result.FilePath)}");
        }
        else if (result.ErrorMessage != null)
        {
            ((App)Avalonia.Application.Current!).QueueToast("Export failed", new Exception(result.ErrorMessage));
        }
    }

    [RelayCommand]
    private async Task ExportToXlsxAsync()
    {
        // Same guard and request as the other exports, sent to the XLSX exporter.
        if (Transactions.Count == 0 || SelectedAccount == null) return;

        var dateRange = AccountsTable.GetCurrentDateRange();
        var request = new TransactionExportRequest
        {
            Rows = Transactions.Select(t => new TransactionExportRow
            {
                Date = t.TransactionDate,
                Payee = t.Payee ?? t.OriginalPayee,
                Category = t.CategoryName,
                Memo = t.DisplayMemo,
                Amount = t.DisplayAmount,
                Balance = t.Running
            }).ToList(),
            AccountName = SelectedAccount!.DisplayName ?? SelectedAccount.Name ?? "",
            AccountNumber = SelectedAccount.MaskedAccountNumber,
            AccountType = SelectedAccount.Type,
            DateRangeStart = dateRange.Start?.ToDateTime(TimeOnly.MinValue),
            DateRangeEnd = dateRange.End?.ToDateTime(TimeOnly.MinValue),
            TotalTransactions = Transactions.Count
        };

        // The spreadsheet variant of the export, handled the same way afterward.
        var result = await _exportService.ExportXlsxAsync(request);

        if (result.Success && result.FilePath != null)
        {
            ((App)Avalonia.Application.Current!).QueueToast($"Exported to {Path.GetFileName(result.FilePath)}");
        }
        else if (result.ErrorMessage != null)
        {
            ((App)Avalonia.Application.Current!).QueueToast("Export failed", new Exception(result.ErrorMessage));
        }
    }

    [RelayCommand]
    private async Task CustomExportAsync()
    {
        // The custom export builds the same request but hands it to a dialog, which decides
        // formats and options before anything is written.
        if (Transactions.Count == 0 || SelectedAccount == null) return;

        var dateRange = AccountsTable.GetCurrentDateRange();
        var request = new TransactionExportRequest
        {
            Rows = Transactions.Select(t => new TransactionExportRow
            {
                Date = t.TransactionDate,
                Payee = t.Payee ?? t.OriginalPayee,
                Category = t.CategoryName,
                Memo = t.DisplayMemo,
                Amount = t.DisplayAmount,
                Balance = t.Running
            }).ToList(),
            AccountName = SelectedAccount!.DisplayName ?? SelectedAccount.Name ?? "",
            AccountNumber = SelectedAccount.MaskedAccountNumber,
            AccountType = SelectedAccount.Type,
            DateRangeStart = dateRange.Start?.ToDateTime(TimeOnly.MinValue),
            DateRangeEnd = dateRange.End?.ToDateTime(TimeOnly.MinValue),
            TotalTransactions = Transactions.Count
        };

        // The dialog owns the actual export, so this method only reports its outcome.
        var result = await _dialogViewModel.ShowCustomExportDialogAsync(request);

        // Confirmation yields a fixed toast; a failure toast appears only when ErrorMessage is
        // non-empty, so cancelling stays silent.
        if (result.IsConfirmed)
        {
            ((App)Avalonia.Application.Current!).QueueToast("Custom export completed");
        }
        else if (!string.IsNullOrEmpty(result.ErrorMessage))
        {
            ((App)Avalonia.Application.Current!).QueueToast("Export failed", new Exception(result.ErrorMessage));
        }
    }

    [RelayCommand]
    private async Task LookupPayeeAsync(PendingTransactionRowViewModel? txn)
    {
        if (txn == null) return;
        // Payee lookup is allowed only when the active model id matches this constant; the message
        // box below explains that this model is the one with web search grounding.
        const string geminiModelRequired = "gemini-flash-latest";
        // A leading "models/" prefix is stripped case-insensitively before comparing, so
        // "models/gemini-flash-latest" and "GEMINI-FLASH-LATEST" both pass.
        var activeModelId = _aiState.ActiveGeminiModel.StartsWith("models/", StringComparison.OrdinalIgnoreCase)
            ? _aiState.ActiveGeminiModel["models/".Length..]
            : _aiState.ActiveGeminiModel;
        // A mismatch shows the message box and returns before any loading flag is set, so the UI
        // state is unchanged.
        if (!string.Equals(activeModelId, geminiModelRequired, StringComparison.OrdinalIgnoreCase))
        {
            // ReSharper disable once MethodHasAsyncOverload
            await _messageBoxService.ShowInfoAsync(
                "This feature requires Google AI Gemini " + geminiModelRequired +
                " to use Google Search grounding. Only this model has real-time web access. " +
                "Other models include outdated built-in data only. " +
                "Please set Gemini " + geminiModelRequired + " to Active on the AI Config page, then try again.",
                "Google AI Required");
            return;
        }

        // Both the screen-wide loading flag and the row's own lookup flag are set; the row's
        // previous lookup error is cleared first.
        IsLoading = true;
        txn.IsLookingUpPayee = true;
        txn.PayeeLookupError = null;
        try
        {
            var result = await _mediator.Send(new LookupPayeeInfoCommand(
                txn.OriginalPayee, txn.DisplayMemo, txn.DisplayAmount, txn.TransactionDate));

            // Every suggestion's display name is exposed to the row, while only the first
            // suggestion is applied to its fields.
            txn.PayeeSuggestions = result.Suggestions
                .Select(p => p.DisplayName)
                .ToList();
            // The first suggestion always replaces Payee, but category name and memo are filled
            // only where the row's value is blank, so user-entered data is kept.
            if (result.Suggestions.Count > 0)
            {
                var s = result.Suggestions[0];
                txn.Payee = s.DisplayName;
                // Guid.Empty means the suggestion carries no category; a real id is applied and
                // the category is marked manual.
                if (s.CategoryId != Guid.Empty)
                {
                    txn.SuggestedCategoryId = s.CategoryId;
                    txn.IsManualCategory = true;
                }
                if (!string.IsNullOrWhiteSpace(s.CategoryName) && string.IsNullOrWhiteSpace(txn.SuggestedCategoryName))
                    txn.SuggestedCategoryName = s.CategoryName;
                // Tags are de-duplicated case-insensitively and joined with ", ", so
                // ["Food","food","Dining"] becomes "Food, Dining"; an empty tag list leaves
                // SuggestedTags as it was.
                if (s.Tags.Count > 0)
                    txn.SuggestedTags = string.Join(", ", s.Tags.Distinct(StringComparer.OrdinalIgnoreCase));
                if (!string.IsNullOrWhiteSpace(s.Description) && string.IsNullOrWhiteSpace(txn.Memo))
                    txn.Memo = s.Description;
                ((App)Avalonia.Application.Current!).QueueToast($"Found payee info: {s.DisplayName}");
            }
            else
            {
                // An empty result is recorded on the row as a lookup error as well as toasted, so
                // the row can show why nothing changed.
                txn.PayeeLookupError = "No payee info found";
                ((App)Avalonia.Application.Current!).QueueToast("No payee info found");
            }
        }
        catch (Exception ex)
        {
            // The inner exception's message is preferred for the row's error text because it is
            // usually the specific cause; the toast still receives the outer exception.
            var msg = ex.InnerException?.Message ?? ex.Message;
            txn.PayeeLookupError = msg;
            ((App)Avalonia.Application.Current!).QueueToast("Payee lookup failed", ex);
        }
        finally
        {
            // Both loading flags are cleared in finally, so the spinner stops after success, an
            // empty result or a failure.
            txn.IsLookingUpPayee = false;
            IsLoading = false;
        }
    }

    [RelayCommand]
    private async Task UpdateAllAsync()
    {
        // AI scanning runs only when rows are loaded; the count shown is every row, though rows
        // that already have a payee are skipped below.
        if (Transactions.Count == 0) return;

        SetProcessing(true, $"Scanning {Transactions.Count} transactions with AI...");
        IsLoading = true;
        var updated = 0;
        try
        {
            // Parallel processing with throttling
            const int maxConcurrency = 5;
            // The semaphore admits at most five lookups at once: all tasks are created at once,
            // but each waits here until a slot frees.
            var semaphore = new SemaphoreSlim(maxConcurrency);
            var lockObj = new object();

            // Select starts one task per row and ToList forces them all to start right away; the
            // index parameter is not used.
            var tasks = Transactions.Select(async (txn, index) =>
            {
                await semaphore.WaitAsync();
                try
                {
                    // Rows that already have a non-blank Payee are skipped unless IsMixEnd is set;
                    // the early return still passes through finally, so the semaphore slot is
                    // released.
                    if (!string.IsNullOrWhiteSpace(txn.Payee) && !txn.IsMixEnd)
                        return;

                    var result = await _mediator.Send(new LookupPayeeInfoCommand(
                        txn.OriginalPayee, txn.DisplayMemo, txn.DisplayAmount, txn.TransactionDate));

                    if (result.Suggestions.Count > 0)
                    {
                        var suggestion = result.Suggestions[0];
                        txn.Payee = suggestion.DisplayName;

                        if (suggestion.CategoryId != Guid.Empty)
                        {
                            txn.SuggestedCategoryId = suggestion.CategoryId;
                            txn.IsManualCategory = true;
                        }

                        // Unlike the single-row lookup, a non-blank suggested category name here
                        // overwrites the row's existing SuggestedCategoryName.
                        if (!string.IsNullOrWhiteSpace(suggestion.CategoryName))
                            txn.SuggestedCategoryName = suggestion.CategoryName;

                        if (suggestion.Tags.Count > 0)
                            txn.SuggestedTags = string.Join(", ", suggestion.Tags.Distinct(StringComparer.OrdinalIgnoreCase));

                        if (!string.IsNullOrWhiteSpace(suggestion.Description) && string.IsNullOrWhiteSpace(txn.Memo))
                            txn.Memo = suggestion.Description;

                        // Several tasks may finish close together, so the shared counter is
                        // incremented under a lock to avoid lost updates.
                        lock (lockObj) { updated++; }
                        ((App)Avalonia.Application.Current!).QueueToast($"Found: {suggestion.DisplayName}");
                    }
                }
                catch (Exception ex)
                {
                    // A failed row is logged and skipped, so one failing lookup does not stop the
                    // others or the final summary.
                    var msg = ex.InnerException?.Message ?? ex.Message;
                    _logger.LogWarning(ex, "[UpdateAll] Failed to lookup txn {Id}: {ErrorMessage}", txn.Id, msg);
                }
                finally
                {
                    semaphore.Release();
                }
            }).ToList();

            // Waits for every row task; failures were already caught inside each task, so this
            // mainly resumes once all slots are done.
            await Task.WhenAll(tasks);

            // The summary compares successful updates against all loaded rows, for example
            // "Updated 3 of 40 transactions".
            if (updated > 0)
            {
                ((App)Avalonia.Application.Current!).QueueToast($"Updated {updated} of {Transactions.Count} transactions");
            }
            else
            {
                ((App)Avalonia.Application.Current!).QueueToast("No new payee info found");
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "[UpdateAll] Error during parallel update");
            ((App)Avalonia.Application.Current!).QueueToast("Update failed: " + (ex.InnerException?.Message ?? ex.Message));
        }
        finally
        {
            IsLoading = false;
            // IsLoading and the processing state are both reset after all tasks finish or the
            // outer block fails.
            SetProcessing(false);
        }
    }

    [RelayCommand]
    private async Task AcceptAsync(PendingTransactionRowViewModel? txn)
    {
        if (txn == null) return;

        // Only matched rows with more than one candidate need the user to pick a target; a matched
        // row with a single candidate takes the plain confirm path below.
        if (txn.State == PendingTransactionState.Matched && txn.MatchCandidates.Count > 1)
        {
            // The dialog starts with the first candidate preselected, the same way as in the bulk
            // commands.
            var selectableCandidates = txn.MatchCandidates
                .Select((c, i) => new SelectableMatchCandidate(c.TargetTransactionId, c.Payee, c.TargetAccountName, c.TransactionDate, c.Amount, i == 0))
                .ToList();

            var reviewItem = new BatchTransferReviewItem(txn.Payee, txn.DisplayAmount, txn.Date, txn.Id, selectableCandidates);
            var result = await _dialogViewModel.ShowTransferReviewDialogAsync(
                "Review Transfer Match",
                null,
                new[] { reviewItem });

            // Cancelling the dialog falls through to the return below, so the row stays pending
            // and nothing is sent.
            if (result?.IsConfirmed == true)
            {
                SetProcessing(true, "Accepting transaction...");
                try
                {
                    // The row is confirmed first, so the result's TransferPendingIds are available
                    // for rule creation.
                    var cmd = new ConfirmPendingTransactionsCommand([txn.Id]);
                    var cmdResult = await _mediator.Send(cmd);

                    var candidate = txn.MatchCandidates.FirstOrDefault(c => c.TargetTransactionId == result.SelectedTransactionId);
                    // FindMatchingRule pairs the row with the chosen candidate to find any
                    // existing rule for it.
                    var rule = FindMatchingRule(txn, candidate);
                    // TransferMatch.ShouldAutoCreateRule compares the row's amount, the rule's
                    // transfer amount and the candidate's amount; only when it agrees is a rule
                    // created with new amounts.
                    if (TransferMatch.ShouldAutoCreateRule(txn.DisplayAmount, rule?.TransferAmount, candidate!.Amount))
                    {
                        // An owner-limited rule passes its owner's name on to the new rule; a
                        // missing owner gives null.
                        var ownerFilter = rule!.MatchingOwnerId != null ? Owners.FirstOrDefault(o => o.Id == rule.MatchingOwnerId)?.Name : null;
                        // The new rule targets the first transfer pending id, uses the candidate's
                        // account name and the row's payee, and takes the larger of the row amount
                        // and the old rule amount via TransferMatch.HigherAmount.
                        await _mediator.Send(new CreateRuleCommand(
                            [cmdResult.TransferPendingIds[0]],
                            candidate.TargetAccountName!,
                            txn.Payee,
                            TransferMatch.HigherAmount(txn.DisplayAmount, rule.TransferAmount),
                            ownerFilter));

                        ((App)Avalonia.Application.Current!).QueueToast("Transaction accepted and rule updated with new amounts");
                    }
                    else
                    {
                        ((App)Avalonia.Application.Current!).QueueToast("Transaction accepted");
                    }

                    SetStage("Refreshing...");
                    // ReSharper disable once MethodHasAsyncOverload
                    await RefreshAsync();
                }
                catch (Exception ex)
                {
                    ((App)Avalonia.Application.Current!).QueueToast("Accept failed", ex);
                }
                finally
                {
                    SetProcessing(false);
                }
            }
            return;
        }

        // The plain path confirms a single row by id with no dialog; the status text shows the raw
        // transaction id.
        SetProcessing(true, $"Accepting {txn.Id}...");
        try
        {
            var cmd = new ConfirmPendingTransactionsCommand([txn.Id]);
            await _mediator.Send(cmd);
            SetStage("Refreshing...");
            // ReSharper disable once MethodHasAsyncOverload
            await RefreshAsync();
            ((App)Avalonia.Application.Current!).QueueToast("Transaction accepted");
        }
        catch (Exception ex)
        {
            ((App)Avalonia.Application.Current!).QueueToast("Accept failed", ex);
        }
        finally
        {
            SetProcessing(false);
        }
    }

    [RelayCommand]
    private async Task ExcludeAsync(PendingTransactionRowViewModel? txn)
    {
        if (txn == null) return;
        SetProcessing(true, $"Excluding {txn.Id}...");
        try
        {
            // Excluding sends the single id in a list, using the same command type as the bulk
            // exclude.
            var cmd = new ExcludeTransactionsCommand { TransactionIds = [txn.Id] };
            await _mediator.Send(cmd);
            SetStage("Refreshing...");
            // ReSharper disable once MethodHasAsyncOverload
            await RefreshAsync();
            ((App)Avalonia.Application.Current!).QueueToast("Transaction excluded");
        }
        catch (Exception ex)
        {
            ((App)Avalonia.Application.Current!).QueueToast("Exclude failed", ex);
        }
        finally
        {
            SetProcessing(false);
        }
    }

    [RelayCommand]
    private async Task AcceptSelectedAsync()
    {
        var selected = Transactions.Where(t => t.IsSelected).ToList();
        if (selected.Count == 0) return;

        // Collect transfer review results FIRST before executing any commands
        var reviewData = new List<(PendingTransactionRowViewModel txn, IReadOnlyList<TransferMatchCandidateDto> candidates)>();
        try
        {
            foreach (var txn in selected)
            {
                // Only selected rows in the Matched state get a review dialog; every other
                // selected row goes straight to confirmation below.
                if(txn.State != PendingTransactionState.Matched)
                    continue;
                var selectableCandidates = txn.MatchCandidates
                    .Select((c, i) => new SelectableMatchCandidate(c.TargetTransactionId, c.Payee, c.TargetAccountName, c.TransactionDate, c.Amount, i == 0))
                    .ToList();

                var reviewItem = new BatchTransferReviewItem(txn.Payee, txn.DisplayAmount, txn.Date, txn.Id, selectableCandidates);
                // The counter counts position in the whole selection, so with [unmatched, matched,
                // matched] the two dialogs read "(2/3)" and "(3/3)".
                var result = await _dialogViewModel.ShowTransferReviewDialogAsync(
                    $"Review Transfer Matches ({selected.IndexOf(txn) + 1}/{selected.Count})",
                    null,
                    new[] { reviewItem });

                if (result?.IsConfirmed == true)
                {
                    var candidate = txn.MatchCandidates.FirstOrDefault(c => c.TargetTransactionId == result.SelectedTransactionId);
                    var rule = FindMatchingRule(txn, candidate);
                    // A null candidate rules out the rule path; otherwise
                    // TransferMatch.ShouldAutoCreateRule decides whether the single found
                    // candidate is stored.
                    var shouldCreateRule = candidate != null
                        && TransferMatch.ShouldAutoCreateRule(txn.DisplayAmount, rule?.TransferAmount, candidate.Amount);
                    // Like the bulk match command: one candidate when the rule check passes,
                    // otherwise the de-duplicated list built from SelectedCandidate or the
                    // placeholder DTO holding the selected id.
                    reviewData.Add((txn, shouldCreateRule
                        ? [candidate!]
                        : new[] { result.SelectedCandidate ?? new TransferMatchCandidateDto(result.SelectedTransactionId, 0, null, null, null, 0m), result.SelectedCandidate! }.Where(c => c != null).Distinct().ToList()));
                }
            }
        }
        catch (Exception ex)
        {
            // A dialog failure is toasted with the first line of its stack trace when one exists,
            // and execution goes on with whatever review results were already collected.
            if (ex.StackTrace is { } dialogStack)
            {
                var first = dialogStack.Split('\n').FirstOrDefault()?.Trim();
                ((App)Avalonia.Application.Current!).QueueToast(first is { Length: > 0 } m ? $"DIALOG: {m}" : "Dialog failed", ex);
            }
            else
            {
                ((App)Avalonia.Application.Current!).QueueToast("Dialog failed", ex);
            }
        }

        // Every selected id is confirmed, matched or not, including matched rows whose review was
        // cancelled.
        var ids = selected.Select(t => t.Id).ToList();
        if (ids.Count == 0 && reviewData.Count == 0) return;

        if (ids.Count > 0)
        {
            SetProcessing(true, $"Accepting {ids.Count} transactions...");
        }

        try
        {
            // toConfirm starts as every selected id and is narrowed to the handler's confirmed ids
            // once the confirm request returns.
            var toConfirm = new List<Guid>(ids);

            if (ids.Count > 0)
            {
                SetStage("Applying categories...");
                var cmd = new ConfirmPendingTransactionsCommand(ids);
                var result = await _mediator.Send(cmd);
                // Later steps use only confirmed ids, so links are built for transactions the
                // handler accepted.
                toConfirm = result.ConfirmedIds.ToList();
                if (result.AutoRuleIds.Count > 0)
                {
                    SetStage("Auto-categorizing by description...");
                    TriggerRuleMatchingStatistics(result.AutoRuleIds);
                }
            }

            // Execute transfer review results with filtered IDs
            if (reviewData.Count > 0)
            {
                SetStage($"Applying {reviewData.Count} transfer match{(reviewData.Count == 1 ? "" : "es")}...");
                // Builds link commands from the reviewed choices with an empty id map and the
                // confirmed ids, then applies them with ApplyBulkLinksAndLearnAsync.
                var linkCommands = BuildBatchLinkCommands(reviewData, new Dictionary<Guid, Guid>(), toConfirm);
                await ApplyBulkLinksAndLearnAsync(
                    linkCommands,
                    reviewData.Select(r => r.txn),
                    new Dictionary<Guid, Guid>(),
                    toConfirm);
            }

            SetStage("Refreshing...");
            // ReSharper disable once MethodHasAsyncOverload
            await RefreshAsync();
            Transactions.ForEach(t => t.IsSelected = false);

            // Failures are selected ids minus confirmed ids, as in the categorized bulk accept.
            var failedCount = ids.Count - toConfirm.Count;
            // The accepted total adds the number of reviewed transfer matches to the confirmed
            // count.
            var totalAccepted = toConfirm.Count + reviewData.Count;
            if (failedCount > 0)
            {
                ((App)Avalonia.Application.Current!).QueueToast(
                    $"{totalAccepted} accepted, {failedCount} failed",
                    failedCount);
            }
            else
            {
                ((App)Avalonia.Application.Current!).QueueToast(
                    $"{totalAccepted} transaction{(totalAccepted == 1 ? "" : "s")} accepted");
            }
        }
        catch (Exception ex)
        {
            ((App)Avalonia.Application.Current!).QueueToast("Accept failed", ex);
        }
        finally
        {
            SetProcessing(false);
        }
    }

    [RelayCommand]
    private async Task ExcludeSelectedAsync()
    {
        // Excludes every selected row whatever its state; an empty selection returns before any
        // busy state is shown.
        var ids = Transactions.Where(t => t.IsSelected).Select(t => t.Id).ToList();
        if (ids.Count == 0) return;
        SetProcessing(true, $"Excluding {ids.Count} transactions...");
        try
        {
            var cmd = new ExcludeTransactionsCommand { TransactionIds = ids };
            await _mediator.Send(cmd);
            SetStage("Refreshing...");
            // ReSharper disable once MethodHasAsyncOverload
            await RefreshAsync();
            Transactions.ForEach(t => t.IsSelected = false);
            ((App)Avalonia.Application.Current!).QueueToast($"{ids.Count} transaction{(ids.Count == 1 ? "" : "s")} excluded");
        }
        catch (Exception ex)
        {
            ((App)Avalonia.Application.Current!).QueueToast("Exclude failed", ex);
        }
        finally
        {
            SetProcessing(false);
        }
    }

    // === Account Selection ===

    [RelayCommand]
    private async Task SelectAccountAsync(BankAccountCardViewModel? card)
    {
        if (card == null) return;
        // Switching accounts sets the selected id before reloading the active account, since the
        // reload relies on SelectedAccountId.
        SelectedAccountId = card.AccountId;
        await RefreshActiveAccountAsync();
    }

    [RelayCommand]
    private async Task ScrollCarouselLeftAsync()
    {
        // Scrolling left always resets the stored carousel offset to the first card.
        await _settings.SetBankingCarouselOffsetAsync(0);
    }

    [RelayCommand]
    private async Task ScrollCarouselRightAsync()
    {
        if (AccountCards.Count == 0) return;
        // The offset is the index of the selected account's card, or of the first card when no
        // card matches the selected id.
        var currentIndex = AccountCards.IndexOf(AccountCards.FirstOrDefault(c => c.AccountId == SelectedAccountId) ?? AccountCards[0]);
        if (currentIndex >= 0)
        {
            // The index is clamped to the last card's position; with four cards and the third
            // selected the stored offset is 2.
            await _settings.SetBankingCarouselOffsetAsync(Math.Min(currentIndex, Math.Max(0, AccountCards.Count - 1)));
        }
    }

    // === Bank Setup Dialog ===
    [RelayCommand]
    private void GoToBankSettings()
    {
        // Bumping SettingsVersion signals a change to whatever watches it, and the setup dialog is
        // closed in the same step.
        SettingsVersion++;
        IsBankSetupDialogOpen = false;
    }

    // === Info Message ===
    [RelayCommand]
    private void DismissInfoMessage()
    {
        // Clearing InfoMessage to null dismisses the banner.
        InfoMessage = null;
    }

    // === Recycle Bin Commands ===
    [RelayCommand]
    private async Task RestoreExcludedAsync(PendingTransactionRowViewModel? txn)
    {
        if (txn == null) return;
        SetProcessing(true, $"Restoring {txn.Id}...");
        try
        {
            // Restoring one row from the recycle bin uses the same command type as the bulk
            // restore.
            var cmd = new RestoreExcludedTransactionsCommand { TransactionIds = [txn.Id] };
            await _mediator.Send(cmd);
            SetStage("Refreshing...");
            // ReSharper disable once MethodHasAsyncOverload
            await RefreshAsync();
            ((App)Avalonia.Application.Current!).QueueToast("Transaction restored");
        }
        catch (Exception ex)
        {
            ((App)Avalonia.Application.Current!).QueueToast("Restore failed", ex);
        }
        finally
        {
            SetProcessing(false);
        }
    }

    [RelayCommand]
    private async Task PermanentDeleteAsync(PendingTransactionRowViewModel? txn)
    {
        if (txn == null) return;
        SetProcessing(true, $"Deleting {txn.Id}...");
        try
        {
            // Permanent deletion runs without an extra confirmation prompt once the command is
            // invoked.
            var cmd = new PermanentDeleteTransactionsCommand { TransactionIds = [txn.Id] };
            await _mediator.Send(cmd);
            SetStage("Refreshing...");
            // ReSharper disable once MethodHasAsyncOverload
            await RefreshAsync();
            ((App)Avalonia.Application.Current!).QueueToast("Transaction deleted");
        }
        catch (Exception ex)
        {
            ((App)Avalonia.Application.Current!).QueueToast("Delete failed", ex);
        }
        finally
        {
            SetProcessing(false);
        }
    }

    [RelayCommand]
    private async Task RestoreSelectedAsync()
    {
        var selected = Transactions.Where(t => t.IsSelected).ToList();
        if (selected.Count == 0) return;

        // Ids are captured before the refresh, so the toast count matches what was sent even after
        // the rows reload.
        var ids = selected.Select(t => t.Id).ToList();
        SetProcessing(true, $"Restoring {ids.Count} transactions...");
        try
        {
            var cmd = new RestoreExcludedTransactionsCommand { TransactionIds = ids };
            await _mediator.Send(cmd);
            SetStage("Refreshing...");
            // ReSharper disable once MethodHasAsyncOverload
            await RefreshAsync();
            Transactions.ForEach(t => t.IsSelected = false);
            ((App)Avalonia.Application.Current!).QueueToast($"{ids.Count} transaction{(ids.Count == 1 ? "" : "s")} restored");
        }
        catch (Exception ex)
        {
            ((App)Avalonia.Application.Current!).QueueToast("Restore failed", ex);
        }
        finally
        {
            SetProcessing(false);
        }
    }

    [RelayCommand]
    private async Task CombineIntoDepositAsync()
    {
        var selected = Transactions.Where(t => t.IsSelected).ToList();
        // Without a selection the user gets a hint toast instead of a silent return.
        if (selected.Count == 0)
        {
            ((App)Avalonia.Application.Current!).QueueToast("Select transactions with the same date to combine");
            return;
        }

        // All selected rows must share one transaction date; for example rows from two different
        // days give two distinct dates and are rejected.
        var dates = selected.Select(t => t.TransactionDate).Distinct().ToList();
        if (dates.Count > 1)
        {
            ((App)Avalonia.Application.Current!).QueueToast("Selected transactions must all have the same date");
            return;
        }
        // Exactly one distinct date remains here, and it becomes the date of the combined deposit.
        var date = dates[0];

        // The dialog collects the deposit's payee, category and tags for the selected account.
        var depositInput = await _dialogViewModel.ShowCombineDepositDialogAsync(date, SelectedAccountId);

        // A null result means the dialog was cancelled, so no command is built.
        if (depositInput == null) return;

        // The command carries the selected ids, their shared date and the dialog's payee, category
        // and tag choices.
        var cmd = new CombineIntoDepositCommand(
            selected.Select(t => t.Id),
            date,
            depositInput.PayeeName,
            depositInput.CategoryId,
            depositInput.TagIds);

        try
        {
            SetProcessing(true, $"Combining {selected.Count} transactions...");
            await _mediator.Send(cmd);
            SetStage("Refreshing...");
            // ReSharper disable once MethodHasAsyncOverload
            await RefreshAsync();
            ((App)Avalonia.Application.Current!).QueueToast("Transactions combined into deposit");
        }
        catch (Exception ex)
        {
            ((App)Avalonia.Application.Current!).QueueToast("Combine failed", ex);
        }
        finally
        {
            SetProcessing(false);
        }
    }

    // === Recycle Bin Selection Commands ===

    /// <summary>
    /// Permanently deletes all selected transactions.
    /// </summary>
    [RelayCommand]
    private async Task PermanentDeleteSelectedAsync()
    {
        var selected = Transactions.Where(t => t.IsSelected).ToList();
        if (selected.Count == 0) return;

        SetProcessing(true, $"Permanently deleting {selected.Count} transactions...");
        try
        {
            // Every selected row is deleted in one command; the count used in the toast is the
            // selection size, not a count reported by the handler.
            var cmd = new PermanentDeleteTransactionsCommand { TransactionIds = selected.Select(t => t.Id).ToList() };
            await _mediator.Send(cmd);
            SetStage("Refreshing...");
            // ReSharper disable once MethodHasAsyncOverload
            await RefreshAsync();
            Transactions.ForEach(t => t.IsSelected = false);
            ((App)Avalonia.Application.Current!).QueueToast($"{selected.Count} transaction{(selected.Count == 1 ? "" : "s")} permanently deleted");
        }
        catch (Exception ex)
        {
            ((App)Avalonia.Application.Current!).QueueToast("Permanent delete failed", ex);
        }
        finally
        {
            SetProcessing(false);
        }
    }
}
