/*
 * Command handlers for a screen that reviews pending bank transactions. They accept, exclude,
 * restore or permanently delete rows, singly or in batches, combine rows into a deposit, and
 * switch the selected account card. Each change goes through a MediatR command or query. On
 * success the handler removes the rows from `_allTransactions`, updates pending counts per
 * account, and raises `HasTransactions` and `ShowEmptyState`. Single-row handlers also remove the
 * row from `Transactions`, while batch handlers call `ApplyFilter` afterwards. Before an accept, a
 * transfer row goes through transfer matching and every row goes through duplicate detection, and
 * either dialog can cancel the accept. Failures are reported through `InfoMessage` instead of
 * being thrown to the caller.
 */
#pragma warning disable NS1010 // Command must use RelayCommand attribute
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Application.Banking.Commands;
using RenlaRa.Application.Banking.Coordinators;
using RenlaRa.Application.Banking.Queries;
using RenlaRa.Desktop.Dialogs;
using RenlaRa.Desktop.Services;
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Domain.Banking;

namespace RenlaRa.Desktop.ViewModels.Banking;

public partial class BankingCenterViewModel : ViewModelBase, INavigationAware, ICacheableViewModel
{
    #region Transaction Commands

    /// <summary>
    /// Runs in this order: resolve the category, check the guard, match the transfer, check for
    /// duplicates, then accept. A cancel at either dialog returns before anything is sent.
    /// </summary>
    [RelayCommand]
    private async Task AcceptAsync(PendingTransactionRowViewModel transaction)
    {
        // This runs before the guard, so the guard reads `SelectedCategoryId` only after this call
        // has run.
        ResolveCategoryFromPath(transaction);
        // Any one of category, matched invoice, transfer or split lets the row pass. A transfer
        // row with no `TransferAccountId` passes here but skips the match step below.
        if (transaction.SelectedCategoryId == null && !transaction.HasMatchedInvoice && !transaction.IsTransfer && !transaction.IsSplit)
        {
            InfoMessage = "Please select a category or transfer account before accepting.";
            return;
        }

        try
        {
            // This stays null unless a transfer match returns an id, and it becomes the last
            // argument of the accept command.
            Guid? transferMatchTransactionId = null;

            // Transfer accounts: detect matching transfers before accepting
            if (transaction.IsTransfer && transaction.TransferAccountId.HasValue)
            {
                // The amount is searched unsigned, so a -250.00 withdrawal is matched as 250.00.
                // The account name falls back from the row to the selected card and then to an
                // empty string. The payee falls back to `Description`.
                var (transferResult, matchedTransferId) = await CheckForTransferMatchWithResultAsync(
                    transaction.Id, transaction.TransferAccountId.Value,
                    Math.Abs(transaction.Amount), transaction.Date,
                    transaction.AccountName ?? SelectedAccount?.AccountName ?? "",
                    transaction.PayeeName ?? transaction.Description);

                // Only `Cancel` aborts. Any other result goes on, and the matched id may still be
                // null.
                if (transferResult == TransferMatchResult.Cancel)
                    return;

                transferMatchTransactionId = matchedTransferId;
            }

            // The signed amount is used here, unlike the transfer check above. Duplicate detection
            // also runs for transfer rows.
            var dupResult = await CheckForDuplicateAsync(
                transaction.Id,
                transaction.AccountId, transaction.Amount, transaction.Date,
                transaction.AccountName ?? SelectedAccount?.AccountName ?? "",
                transaction.PayeeName ?? transaction.Description);

            if (dupResult.Decision == DuplicateDecision.Cancel)
                return;

            // The row is excluded against the candidate the user picked, and the accept command is
            // never sent. The method returns whether or not the exclusion succeeded, and a failed
            // exclusion sets no message.
            if (dupResult.Decision == DuplicateDecision.ExcludeAsDuplicate)
            {
                var excluded = await _mediator.Send(new ExcludePendingTransactionCommand(
                    transaction.Id, dupResult.SelectedCandidateId));
                if (excluded)
                {
                    // The row leaves both the master list and the visible collection before the
                    // counts are updated, so the counts reflect the removal.
                    _allTransactions.Remove(transaction);
                    Transactions.Remove(transaction);
                    UpdateTransactionCounts();
                    DecrementAccountPendingCount(transaction.AccountId);
                    OnPropertyChanged(nameof(HasTransactions));
                    OnPropertyChanged(nameof(ShowEmptyState));
                    InfoMessage = "Transaction excluded as duplicate.";
                }
                return;
            }

            // Category and transfer account are mutually exclusive. A transfer sends a null
            // category plus its account, and any other row sends its category plus a null account.
            // Both rule arguments are always null here.
            var result = await _mediator.Send(new AcceptPendingTransactionCommand(
                transaction.Id,
                transaction.IsTransfer ? null : transaction.SelectedCategoryId,
                null, // createRule
                null, // createRuleName
                transaction.IsTransfer ? transaction.TransferAccountId : null,
                transferMatchTransactionId));

            if (result.Success)
            {
                _allTransactions.Remove(transaction);
                Transactions.Remove(transaction);
                UpdateTransactionCounts();
                DecrementAccountPendingCount(transaction.AccountId);
                OnPropertyChanged(nameof(HasTransactions));
                OnPropertyChanged(nameof(ShowEmptyState));
                // The null-conditional skips invalidation when no cache service is set.
                _cacheInvalidationService?.InvalidateAll("BankingAcceptSingle");
            }
            else
            {
                InfoMessage = result.ErrorMessage ?? "Failed to accept transaction.";
            }
        }
        catch (Exception ex)
        {
            // An exception from a dialog or the mediator leaves the row in place and shows only
            // the message.
            InfoMessage = $"Failed to accept transaction: {ex.Message}";
        }
    }

    /// <summary>
    /// The user must confirm before anything is sent, and declining changes nothing. The amount is
    /// shown in currency format (`C2`) for the current culture. The exclude command gets no
    /// candidate id here, unlike the duplicate path.
    /// </summary>
    [RelayCommand]
    private async Task ExcludeAsync(PendingTransactionRowViewModel transaction)
    {
        var confirmed = await ShowConfirmationAsync(
            "Delete Transaction",
            $"Are you sure you want to delete this transaction?\n\n{transaction.PayeeName}  {transaction.Amount:C2}\n\nThis action cannot be undone.",
            "Delete");
        if (!confirmed) return;

        try
        {
            var success = await _mediator.Send(new ExcludePendingTransactionCommand(transaction.Id));
            if (success)
            {
                _allTransactions.Remove(transaction);
                Transactions.Remove(transaction);
                UpdateTransactionCounts();
                DecrementAccountPendingCount(transaction.AccountId);
                OnPropertyChanged(nameof(HasTransactions));
                OnPropertyChanged(nameof(ShowEmptyState));
            }
            else
            {
                InfoMessage = "Failed to exclude transaction.";
            }
        }
        catch (Exception ex)
        {
            InfoMessage = $"Failed to exclude transaction: {ex.Message}";
        }
    }

    [RelayCommand]
    private async Task AcceptSelectedAsync()
    {
        // Categories are resolved on every selected row before filtering, so rows that gain a
        // category here are included in the batch.
        foreach (var t in Transactions.Where(t => t.IsSelected))
            ResolveCategoryFromPath(t);

        // Only rows with a category, a split or a transfer are taken. Selected transfer rows
        // without a category are included, as in the single accept.
        var selected = Transactions.Where(t => t.IsSelected && (t.SelectedCategoryId != null || t.IsSplit || t.IsTransfer)).ToList();
        // The method also stops here when rows are selected but none has a category, split or
        // transfer.
        if (selected.Count == 0)
        {
            InfoMessage = "Please select transactions with categories assigned.";
            return;
        }

        try
        {
                        // Pre-compute transfer matches for selected transfer transactions
            var transferMatchIds = await ResolveTransferMatchesForBatchAsync(selected);
            // A null result means the user cancelled during the transfer pre-pass, so no row is
            // touched. Otherwise the dictionary maps a row id to its matched transfer id.
            if (transferMatchIds == null) return; // Batch cancelled

            // `accepted` holds both accepted rows and rows excluded as duplicates, because both
            // leave the pending list. `excludedAsDuplicate` separates the two for the message.
            var accepted = new List<PendingTransactionRowViewModel>();
            var excludedAsDuplicate = 0;
            var cancelledByUser = false;

            // Rows are processed one at a time, and each may open its own duplicate dialog.
            foreach (var txn in selected)
            {
                // Skip if transfer match was cancelled (not in dictionary, but IsTransfer)
                if (!transferMatchIds.ContainsKey(txn.Id) && txn.IsTransfer && txn.TransferAccountId.HasValue)
                    continue;
                // An exception on one row is logged and the loop moves on. That row then counts as
                // skipped or failed.
                try
                {
                    // Check for duplicates per transaction
                    var dupResult = await CheckForDuplicateAsync(
                        txn.Id,
                        txn.AccountId, txn.Amount, txn.Date,
                        txn.AccountName ?? SelectedAccount?.AccountName ?? "",
                        txn.PayeeName ?? txn.Description);

                    // A cancel stops the loop. Rows already handled stay accepted and are still
                    // removed below.
                    if (dupResult.Decision == DuplicateDecision.Cancel)
                    {
                        cancelledByUser = true;
                        break;
                    }

                    if (dupResult.Decision == DuplicateDecision.ExcludeAsDuplicate)
                    {
                        var excluded = await _mediator.Send(new ExcludePendingTransactionCommand(
                            txn.Id, dupResult.SelectedCandidateId));
                        if (excluded)
                        {
                            accepted.Add(txn);
                            excludedAsDuplicate++;
                        }
                        continue;
                    }

                    // Use existing transfer match if already resolved by batch pre-processing
                    transferMatchIds.TryGetValue(txn.Id, out var transferMatchTxId);

                    // The same category-or-transfer split as the single accept. A missing
                    // dictionary entry leaves `transferMatchTxId` null.
                    var result = await _mediator.Send(new AcceptPendingTransactionCommand(
                        txn.Id,
                        txn.IsTransfer ? null : txn.SelectedCategoryId,
                        null, // createRule
                        null, // createRuleName
                        txn.IsTransfer ? txn.TransferAccountId : null,
                        transferMatchTxId));
                    if (result.Success)
                    {
                        accepted.Add(txn);
                    }
                }
                catch (Exception ex)
                {
                    _logger?.LogWarning(ex, "[BankingCenter] Failed to accept selected transaction {Id}", txn.Id);
                }
            }

            // Only `_allTransactions` is trimmed here, and `ApplyFilter` below follows. The
            // decrements are grouped by account: three rows from account A and one from B
            // decrement A by 3 and B by 1.
            if (accepted.Count > 0)
            {
                var acceptedIds = new HashSet<Guid>(accepted.Select(t => t.Id));
                _allTransactions.RemoveAll(t => acceptedIds.Contains(t.Id));
                _cacheInvalidationService?.InvalidateAll("BankingAcceptSelected");

                foreach (var group in accepted.GroupBy(t => t.AccountId))
                {
                    DecrementAccountPendingCount(group.Key, group.Count());
                }
            }

            // This runs even when nothing was accepted, so every completed batch clears the
            // selection.
            SelectAll = false;
            UpdateTransactionCounts();
            ApplyFilter();
            OnPropertyChanged(nameof(HasTransactions));
            OnPropertyChanged(nameof(ShowEmptyState));

            // Example: 5 selected, 4 in `accepted`, 1 of them excluded. That gives `acceptedOnly`
            // 3 and `skippedOrFailed` 1. The result reads "Accepted 3 transactions. 1 excluded as
            // duplicate. 1 skipped or failed."
            var acceptedOnly = accepted.Count - excludedAsDuplicate;
            var skippedOrFailed = selected.Count - accepted.Count;

            var resultParts = new List<string>();
            if (acceptedOnly > 0)
                resultParts.Add($"Accepted {acceptedOnly} transaction{(acceptedOnly == 1 ? "" : "s")}.");
            if (excludedAsDuplicate > 0)
                resultParts.Add($"{excludedAsDuplicate} excluded as duplicate{(excludedAsDuplicate == 1 ? "" : "s")}.");
            if (skippedOrFailed > 0 && !cancelledByUser)
                resultParts.Add($"{skippedOrFailed} skipped or failed.");
            if (cancelledByUser)
                resultParts.Add("Batch cancelled by user.");

            // A run where every row was simply accepted sets no message. On a cancel, the skipped
            // count is replaced by the cancellation note.
            if (resultParts.Count > 0 && (excludedAsDuplicate > 0 || skippedOrFailed > 0 || cancelledByUser))
                InfoMessage = string.Join(" ", resultParts);
        }
        catch (Exception ex)
        {
            InfoMessage = $"Failed to accept selected transactions: {ex.Message}";
        }
    }

    /// <summary>
    /// This takes every selected row, whatever its category, and sends them in one bulk call
    /// through the coordinator instead of row by row.
    /// </summary>
    [RelayCommand]
    private async Task ExcludeSelectedAsync()
    {
        var selected = Transactions.Where(t => t.IsSelected).ToList();
        if (selected.Count == 0)
        {
            InfoMessage = "Please select transactions to exclude.";
            return;
        }

        var confirmed = await ShowConfirmationAsync(
            "Delete Transactions",
            $"Are you sure you want to delete {selected.Count} selected transaction{(selected.Count == 1 ? "" : "s")}?\n\nThis action cannot be undone.",
            "Delete");
        if (!confirmed) return;

        try
        {
            var ids = selected.Select(t => t.Id).ToList();
            var result = await _pendingListCoordinator.BulkExcludeAsync(ids);

            // On failure nothing is removed locally, and the message reports `FailedCount` out of
            // the selected total.
            if (result.Success)
            {
                var excludedIds = new HashSet<Guid>(selected.Select(t => t.Id));
                _allTransactions.RemoveAll(t => excludedIds.Contains(t.Id));

                // The decrements are grouped per account, the same way as in the batch accept.
                foreach (var group in selected.GroupBy(t => t.AccountId))
                {
                    DecrementAccountPendingCount(group.Key, group.Count());
                }

                SelectAll = false;
                UpdateTransactionCounts();
                ApplyFilter();
                OnPropertyChanged(nameof(HasTransactions));
                OnPropertyChanged(nameof(ShowEmptyState));
            }
            else
            {
                InfoMessage = $"Failed to exclude {result.FailedCount} of {selected.Count} transactions.";
            }
        }
        catch (Exception ex)
        {
            InfoMessage = $"Failed to exclude selected transactions: {ex.Message}";
        }
    }

    /// <summary>
    /// The previous card is deselected first, so only one card is marked. `ShowAccountColumn` is
    /// raised because it depends on `SelectedAccount`.
    /// </summary>
    [RelayCommand]
    private async Task SelectAccountAsync(BankAccountCardViewModel account)
    {
        if (SelectedAccount != null)
            SelectedAccount.IsSelected = false;

        account.IsSelected = true;
        SelectedAccount = account;
        OnPropertyChanged(nameof(ShowAccountColumn));

        // A card whose `AccountId` is `Guid.Empty` is passed on as a null account id.
        Guid? accountId = account.AccountId == Guid.Empty ? null : account.AccountId;
        await LoadTransactionsForAccountAsync(accountId);
    }

    [RelayCommand]
    private async Task ScrollCarouselLeftAsync()
    {
        if (AccountCards.Count == 0) return;

        var currentIndex = SelectedAccountIndex;
        // The index wraps around. With 4 cards, index 0 goes to 3, and any index at or below zero
        // also goes to the last card.
        var nextIndex = currentIndex <= 0 ? AccountCards.Count - 1 : currentIndex - 1;
        await SelectAccountAsync(AccountCards[nextIndex]);
    }

    [RelayCommand]
    private async Task ScrollCarouselRightAsync()
    {
        if (AccountCards.Count == 0) return;

        var currentIndex = SelectedAccountIndex;
        // With 4 cards, index 3 goes to 0, and any index at or past the last card wraps to 0.
        var nextIndex = currentIndex >= AccountCards.Count - 1 ? 0 : currentIndex + 1;
        await SelectAccountAsync(AccountCards[nextIndex]);
    }

    internal void UpdateSelectedCount()
    {
        // This counts selected rows in the visible `Transactions` only. Combine eligibility is
        // then recomputed because it depends on the same selection.
        SelectedCount = Transactions.Count(t => t.IsSelected);
        OnPropertyChanged(nameof(HasSelection));
        UpdateCanCombineIntoDeposit();
    }

    /// <summary>
    /// At least 2 selected non-split-line rows are required. They must share one account, none may
    /// be split, transfer or excluded, none may be zero, and all must share a sign. So +100 and +50
    /// qualify, but +100 and -50 do not.
    /// </summary>
    internal void UpdateCanCombineIntoDeposit()
    {
        var selected = Transactions.Where(t => t.IsSelected && !t.IsSplitLineDisplay).ToList();

        if (selected.Count < 2)
        {
            CanCombineIntoDeposit = false;
            return;
        }

        var firstAccountId = selected[0].AccountId;
        if (selected.Any(t => t.AccountId != firstAccountId))
        {
            CanCombineIntoDeposit = false;
            return;
        }

        // Splits, transfers and excluded transactions can't be folded into a deposit.
        if (selected.Any(t => t.IsSplit || t.IsTransfer || t.IsExcluded))
        {
            CanCombineIntoDeposit = false;
            return;
        }

        // Zero-amount transactions can't be combined.
        if (selected.Any(t => t.Amount == 0m))
        {
            CanCombineIntoDeposit = false;
            return;
        }

        // Zero amounts were rejected above, so the sign here is -1 or 1.
        var firstSign = Math.Sign(selected[0].Amount);
        if (selected.Any(t => Math.Sign(t.Amount) != firstSign))
        {
            CanCombineIntoDeposit = false;
            return;
        }

        CanCombineIntoDeposit = true;
    }

    /// <summary>
    /// This is public so code outside this class can report a selection change and refresh the
    /// count and combine flag.
    /// </summary>
    public void OnTransactionSelectionChanged()
    {
        UpdateSelectedCount();
    }

    #endregion

    #region Navigation Commands

    [RelayCommand]
    private void GoToBankSettings()
    {
        _navigationService.NavigateTo("Settings");
    }

    [RelayCommand]
    private void DismissInfoMessage()
    {
        InfoMessage = null;
    }

    #endregion

    #region Duplicate Detection

    /// <summary>
    /// Queries the duplicate candidates for the row. With no candidates it returns `Accepted`
    /// without a dialog. If there is no classic desktop main window to own the dialog, it also
    /// returns `Accepted` without asking.
    /// </summary>
    private async Task<DuplicateDetectionResult> CheckForDuplicateAsync(
        Guid sourceTransactionId,
        Guid accountId,
        decimal amount,
        DateOnly date,
        string accountName,
        string payee)
    {
        try
        {
            var candidates = await _mediator.Send(new FindDuplicateCandidatesQuery(sourceTransactionId, accountId, amount, date));

            if (candidates.Count == 0)
                return DuplicateDetectionResult.Accepted;

            if (Avalonia.Application.Current?.ApplicationLifetime
                is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop &&
                desktop.MainWindow is { } owner)
            {
                // Whatever the dialog returns (accept, cancel, or exclude with a candidate) is
                // passed straight back to the caller.
                return await DuplicateDetectionDialog.ShowAsync(owner, accountName, date, payee, amount, candidates);
            }

            return DuplicateDetectionResult.Accepted;
        }
        catch (Exception ex)
        {
            // Any failure returns `Cancelled`, so callers abort instead of accepting a row that
            // was never checked.
            _logger?.LogWarning(ex, "Failed to check for potential duplicates — cancelling action to be safe");
            return DuplicateDetectionResult.Cancelled;
        }
    }

    #endregion

    #region Excluded History Commands

    /// <summary>
    /// A restored row stays in `_allTransactions` and has its status changed in place.
    /// `ApplyFilter` then decides whether it is visible under the current filter.
    /// </summary>
    [RelayCommand]
    private async Task RestoreExcludedAsync(PendingTransactionRowViewModel transaction)
    {
        try
        {
            var result = await _mediator.Send(new RestoreExcludedTransactionCommand(transaction.Id));
            if (result)
            {
                transaction.Status = PendingTransactionStatus.ForReview;
                ApplyFilter();
                UpdateTransactionCounts();
                OnPropertyChanged(nameof(HasTransactions));
                OnPropertyChanged(nameof(ShowEmptyState));
                InfoMessage = "Transaction restored to For Review.";
            }
            else
            {
                InfoMessage = "Failed to restore transaction.";
            }
        }
        catch (Exception ex)
        {
            InfoMessage = $"Failed to restore transaction: {ex.Message}";
        }
    }

    /// <summary>
    /// Confirmation is required first. Unlike the exclude paths, this does not call
    /// `DecrementAccountPendingCount`.
    /// </summary>
    [RelayCommand]
    private async Task PermanentDeleteAsync(PendingTransactionRowViewModel transaction)
    {
        var confirmed = await ShowConfirmationAsync(
            "Permanently Delete",
            $"Are you sure you want to permanently delete this transaction?\n\n{transaction.PayeeName}  {transaction.Amount:C2}\n\nThis cannot be undone — the transaction will be removed from the database.",
            "Delete Forever");
        if (!confirmed) return;

        try
        {
            var result = await _mediator.Send(new PermanentDeleteExcludedTransactionCommand(transaction.Id));
            if (result)
            {
                _allTransactions.Remove(transaction);
                Transactions.Remove(transaction);
                UpdateTransactionCounts();
                OnPropertyChanged(nameof(HasTransactions));
                OnPropertyChanged(nameof(ShowEmptyState));
            }
            else
            {
                InfoMessage = "Failed to delete transaction.";
            }
        }
        catch (Exception ex)
        {
            InfoMessage = $"Failed to delete transaction: {ex.Message}";
        }
    }

    /// <summary>
    /// Rows are restored one at a time. A failed restore is silently left out of the count, and the
    /// message is set even when the count is 0.
    /// </summary>
    [RelayCommand]
    private async Task RestoreSelectedAsync()
    {
        var selected = Transactions.Where(t => t.IsSelected).ToList();
        if (selected.Count == 0)
        {
            InfoMessage = "Please select transactions to restore.";
            return;
        }

        try
        {
            var restoredCount = 0;
            foreach (var transaction in selected)
            {
                // If an exception occurs partway, earlier rows keep their new status, but the
                // filter and count refresh below is skipped.
                var result = await _mediator.Send(new RestoreExcludedTransactionCommand(transaction.Id));
                if (result)
                {
                    transaction.Status = PendingTransactionStatus.ForReview;
                    restoredCount++;
                }
            }

            SelectAll = false;
            ApplyFilter();
            UpdateTransactionCounts();
            OnPropertyChanged(nameof(HasTransactions));
            OnPropertyChanged(nameof(ShowEmptyState));
            InfoMessage = $"Restored {restoredCount} transaction{(restoredCount == 1 ? "" : "s")} to For Review.";
        }
        catch (Exception ex)
        {
            InfoMessage = $"Failed to restore selected transactions: {ex.Message}";
        }
    }

    #endregion

    #region Combine Into Deposit

    [RelayCommand]
    private async Task CombineIntoDepositAsync()
    {
        // Split-line rows are left out, the same way as in `UpdateCanCombineIntoDeposit`.
        var selected = Transactions.Where(t => t.IsSelected && !t.IsSplitLineDisplay).ToList();
        if (selected.Count < 2)
        {
            InfoMessage = "Select at least 2 transactions to combine into a deposit.";
            return;
        }

        // The rules are recomputed from the current selection rather than trusting the flag's last
        // value.
        UpdateCanCombineIntoDeposit();
        if (!CanCombineIntoDeposit)
        {
            InfoMessage = "Selected transactions can't be combined into a deposit. Make sure they share the same account and sign, aren't transfers or splits, and none are excluded.";
            return;
        }

        // The dialog needs the desktop main window as its owner, and without one the command stops
        // with a message.
        if (Avalonia.Application.Current?.ApplicationLifetime
            is not Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop
            || desktop.MainWindow is not { } owner)
        {
            InfoMessage = "Unable to open dialog.";
            return;
        }

        // The dialog runs outside the try block below. If the user does not accept, nothing is
        // sent.
        var result = await CombineIntoDepositDialog.ShowAsync(owner, selected);
        if (!result.Accepted) return;

        try
        {
            // The returned id is used only in the log line below.
            var newId = await _mediator.Send(new RenlaRa.Application.Transactions.Commands.CombineIntoDeposit.CombineTransactionsIntoDepositCommand(
                selected.Select(t => t.Id).ToList(), result.Date, result.Payee, result.Memo));

            var combinedIds = new HashSet<Guid>(selected.Select(t => t.Id));
            _allTransactions.RemoveAll(t => combinedIds.Contains(t.Id));
            _cacheInvalidationService?.InvalidateAll("CombineDeposit");

            SelectAll = false;
            // This is recomputed after `SelectAll` is reset, so the flag matches whatever
            // selection remains.
            UpdateCanCombineIntoDeposit();
            ApplyFilter();
            UpdateTransactionCounts();
            OnPropertyChanged(nameof(HasTransactions));
            OnPropertyChanged(nameof(ShowEmptyState));

            // Surface the new deposit in the account bubbles/pending counts.
            await LoadDataAsync();

            InfoMessage = $"Combined {selected.Count} transactions into a single deposit.";
            _logger?.LogInformation("[BankingCenter] Combined {Count} transactions into deposit {Id}", selected.Count, newId);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[BankingCenter] Failed to combine selected transactions into a deposit");
            InfoMessage = $"Failed to combine into deposit: {ex.Message}";
        }
    }

    #endregion
}
