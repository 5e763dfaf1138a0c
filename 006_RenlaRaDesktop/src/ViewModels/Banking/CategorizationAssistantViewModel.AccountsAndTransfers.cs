/*
 * Builds the category autocomplete list, runs the assistant's processing pipeline one account at a
 * time, handles skipping and advancing through decisions, and drives the transfer review phase.
 * StartAsync can fill _accountQueue with every account that still has uncategorized transactions;
 * LoadNextAccountAsync moves one account's transactions into _pendingTransactions, and
 * ProcessCurrentAccountAsync sends a snapshot of them to the processor service, applies
 * auto-matches, queues decisions, detects transfers and picks the next phase. The queues, counters
 * and _cts are shared state across these methods and the user-driven commands. Transfer review
 * commands confirm or reject each pending link, keep a one-step undo, and call
 * AdvanceFromTransferReviewAsync once PendingTransfers is empty.
 */
using System.Text.Json;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Application.Accounts.Queries.GetAllAccounts;
using RenlaRa.Application.Amazon.DTOs;
using RenlaRa.Application.Amazon.Queries;
using RenlaRa.Application.Banking.Commands;
using RenlaRa.Application.Banking.DTOs;
using RenlaRa.Application.Banking.Queries;
using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Application.Categories.Queries.GetAllCategories;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Payees.DTOs;
using RenlaRa.Application.Transactions.DTOs;
using RenlaRa.Application.Transactions.Queries;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Banking;
using RenlaRa.Desktop.Controls;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.Dialogs;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Desktop.ViewModels.Banking;

/// <summary>
/// ViewModel for the guided categorization assistant wizard.
/// </summary>
public partial class CategorizationAssistantViewModel : ViewModelBase
{
    #region Category Autocomplete

    /// <summary>
    /// Rebuilds CategoryItems from scratch: filtered categories sorted by path come first, then
    /// open non-investment accounts sorted by name as transfer targets.
    /// </summary>
    private async Task LoadCategoryItemsAsync()
    {
        CategoryItems.Clear();

        try
        {
            // Load categories
            var categories = await _mediator.Send(new GetAllCategoriesQuery());
            // The unfiltered list is kept in _allCategories even when CategoryUsageFilter narrows
            // what is shown.
            _allCategories = categories.ToList();

            // Filter by CategoryUsageFilter
            var filteredCategories = _allCategories.AsEnumerable();
            // With a filter such as "Expense", categories whose UsageType is "Expense" or "Either"
            // are kept, compared case-insensitively; "All" keeps everything.
            if (CategoryUsageFilter != "All")
            {
                filteredCategories = filteredCategories.Where(c =>
                    string.Equals(c.UsageType, CategoryUsageFilter, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(c.UsageType, "Either", StringComparison.OrdinalIgnoreCase));
            }

            foreach (var category in filteredCategories.OrderBy(c => c.FullPath))
            {
                // Falls back to the raw path, or the name when the path is null, if no formatter
                // is set or it returns null.
                var formattedPath = CategoryPathFormatter?.Invoke(category.FullPath ?? category.Name) ?? category.FullPath ?? category.Name;
                CategoryItems.Add(new CategoryLookupItemWrapper(
                    category.Id,
                    formattedPath,
                    category.Type ?? ""));
            }

            // Load accounts as category items (transfers)
            var accounts = await _mediator.Send(new GetAllAccountsQuery(IncludeClosed: false));
            foreach (var account in accounts.OrderBy(a => a.Name))
            {
                if (account.AccountType == "Investment")
                    continue; // Can't directly transfer to investment accounts

                // Transfer items reuse the account Id and carry the type "Account", which is what
                // separates them from real categories in the same list.
                CategoryItems.Add(new CategoryLookupItemWrapper(
                    account.Id,
                    $"[Transfer] {account.Name}",
                    "Account"));
            }

            _logger.LogInformation("Loaded {Count} items for category autocomplete ({Categories} categories, {Accounts} accounts)",
                CategoryItems.Count, _allCategories.Count, CategoryItems.Count - _allCategories.Count);
        }
        catch (Exception ex)
        {
            // The exception is not rethrown, so CategoryItems keeps whatever was added before the
            // failure.
            _logger.LogWarning(ex, "Failed to load categories/accounts for autocomplete");
        }
    }

    #endregion

    #region Commands - Start/Stop

    [RelayCommand]
    private async Task StartAsync()
    {
        // A fresh token source per run; Stop cancels this one and ProcessCurrentAccountAsync
        // passes its token to the processor.
        _cts = new CancellationTokenSource();
        IsProcessing = true;
        CanStart = false;
        CanStop = true;

        // Without the all-accounts option, processing goes straight to ProcessCurrentAccountAsync
        // with whatever _pendingTransactions already holds.
        if (IncludeAllAccounts && GetAllAccountsTransactionsAsync != null)
        {
            try
            {
                // Runs the delegate on the thread pool so gathering every account's transactions
                // does not block the UI thread.
                var allAccountsData = await Task.Run(() => GetAllAccountsTransactionsAsync!());
                _accountQueue.Clear();

                // Only accounts with at least one transaction that passes NeedsCategorization are
                // queued.
                foreach (var account in allAccountsData.Where(a =>
                    a.Transactions.Any(NeedsCategorization)))
                {
                    _accountQueue.Enqueue(account);
                }

                TotalAccountsToProcess = _accountQueue.Count;
                AccountsProcessed = 0;

                _logger.LogInformation("Include all accounts: found {Count} accounts with uncategorized transactions", TotalAccountsToProcess);

                // This return skips ProcessCurrentAccountAsync, so its finally never runs, and
                // IsProcessing and CanStop are reset here and in the catch below.
                if (_accountQueue.Count == 0)
                {
                    _logger.LogWarning("No accounts with uncategorized transactions");
                    CurrentPhase = AssistantPhase.Summary;
                    IsProcessing = false;
                    CanStop = false;
                    return;
                }

                // Dequeues the first account into _pendingTransactions so the shared call below
                // has something to process.
                await LoadNextAccountAsync();
            }
            catch (Exception ex)
            {
                // A load failure ends the run at the summary rather than propagating out of the
                // command.
                _logger.LogError(ex, "Failed to load all accounts");
                CurrentPhase = AssistantPhase.Summary;
                IsProcessing = false;
                CanStop = false;
                return;
            }
        }

        await ProcessCurrentAccountAsync();
    }

    /// <summary>
    /// Does nothing when the queue is empty; it contains no await, so it completes synchronously.
    /// </summary>
    private async Task LoadNextAccountAsync()
    {
        if (!_accountQueue.TryDequeue(out var account))
            return;

        // Counted when loaded, so the first account shows as 1 of N while it is being worked on.
        AccountsProcessed++;
        CurrentAccountName = account.AccountName;
        _pendingTransactions.Clear();
        _pendingTransactions.AddRange(account.Transactions.Where(NeedsCategorization));
        // Accumulates across accounts: with 5 then 3 uncategorized transactions, TotalTransactions
        // grows by 5 and later by 3 more.
        TotalTransactions += _pendingTransactions.Count;

        _logger.LogInformation("Loaded account '{AccountName}' with {Count} uncategorized transactions ({Processed}/{Total})",
            account.AccountName, _pendingTransactions.Count, AccountsProcessed, TotalAccountsToProcess);
    }

    /// <summary>
    /// Processes the current account and then chooses the next phase; it calls itself to move on to
    /// queued accounts when there is nothing to review.
    /// </summary>
    private async Task ProcessCurrentAccountAsync()
    {
        _logger.LogInformation("ProcessCurrentAccountAsync called with {Count} pending transactions", _pendingTransactions.Count);

        // An account with no pending work is skipped by loading and processing the next one; only
        // an empty queue ends at the summary.
        if (_pendingTransactions.Count == 0)
        {
            if (_accountQueue.Count > 0)
            {
                await LoadNextAccountAsync();
                await ProcessCurrentAccountAsync();
                return;
            }

            _logger.LogWarning("No pending transactions to process");
            CurrentPhase = AssistantPhase.Summary;
            IsProcessing = false;
            CanStop = false;
            return;
        }

        CurrentPhase = AssistantPhase.AutoProcessing;
        // Stopped in the finally block, so every exit path through the try ends the timer.
        StartCategorizationTimer(_pendingTransactions.Count);

        _logger.LogInformation("Phase changed to AutoProcessing");

        try
        {
            // Progress<T> captures the synchronization context present when it is constructed, so
            // OnProgressUpdate is posted there rather than run on the worker thread.
            var progress = new Progress<AssistantProgressUpdate>(OnProgressUpdate);

            _logger.LogInformation("Starting ProcessForAssistantAsync...");
            // The processor works on a copy, so later changes to _pendingTransactions cannot
            // affect the running job.
            var pendingSnapshot = _pendingTransactions.ToList();
            var result = await Task.Run(() => _processorService.ProcessForAssistantAsync(pendingSnapshot, progress, _cts.Token));

            _logger.LogInformation("ProcessForAssistantAsync completed: AutoApplied={AutoApplied}, RuleMatched={Rules}, HistoryMatched={History}, NeedingDecision={Decisions}",
                result.AutoApplied.Count, result.RuleMatched, result.HistoryMatched, result.NeedingDecision);

            if (result.AutoApplied.Count > 0)
            {
                await ApplyAutoMatchedAsync(result.AutoApplied, _cts.Token);
            }

            // These counters add up over all accounts in one run, not just the current one.
            RuleMatchedCount += result.RuleMatched;
            HistoryMatchedCount += result.HistoryMatched;

            foreach (var item in result.DecisionQueue)
            {
                _decisionQueue.Enqueue(item);
            }
            // Adds the processor's NeedingDecision figure, not the queue length, so the total
            // reflects what the processor reported.
            DecisionQueueTotal += result.NeedingDecision;

            _logger.LogInformation("Decision queue now has {Count} items", _decisionQueue.Count);

            // Detect transfer links before the decision queue.
            await RunTransferDetectionAsync(_cts.Token);

            // Transfer Review (if any transfers were detected) → Decisions (if any)
            // → AIProcessing (if any queued) → Summary.
            if (HasPendingTransfers)
            {
                _logger.LogInformation("Transitioning to TransferReview phase with {Count} pending transfers", PendingTransfers.Count);
                CurrentPhase = AssistantPhase.TransferReview;
            }
            else if (_decisionQueue.Count > 0)
            {
                _logger.LogInformation("Transitioning to Decisions phase");
                CurrentPhase = AssistantPhase.Decisions;
                // From here the phase is driven by user commands; IsProcessing is still cleared by
                // the finally below.
                await LoadNextDecisionAsync();
            }
            else if (_aiRequests.Count > 0)
            {
                _logger.LogInformation("Transitioning to AIProcessing phase");
                CurrentPhase = AssistantPhase.AIProcessing;
                await ProcessAIRequestsAsync();
            }
            else if (_accountQueue.Count > 0)
            {
                // Reached only when this account produced no transfers, decisions or AI requests;
                // the nested call's finally runs before this one's.
                await LoadNextAccountAsync();
                await ProcessCurrentAccountAsync();
            }
            else
            {
                _logger.LogInformation("Transitioning to Summary phase (nothing to decide)");
                CurrentPhase = AssistantPhase.Summary;
            }

            _logger.LogInformation("ProcessCurrentAccountAsync completed, CurrentPhase={Phase}", CurrentPhase);
        }
        catch (OperationCanceledException)
        {
            _logger.LogInformation("Categorization assistant was cancelled");
            CurrentPhase = AssistantPhase.Summary;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error during categorization assistant processing");
            CurrentPhase = AssistantPhase.Summary;
        }
        finally
        {
            // Runs on every exit, including after a nested call for the next account, which simply
            // resets the same flags twice.
            IsProcessing = false;
            StopCategorizationTimer();
            CanStop = false;
        }
    }

    [RelayCommand]
    private void Stop()
    {
        // Null-conditional because Stop can run before any StartAsync has created a token source.
        _cts?.Cancel();
        CanStop = false;
    }

    #endregion

    #region Commands - Actions

    /// <summary>
    /// Records a skip for the current transaction, dropping any Amazon match UI first, then either
    /// resumes paused AI processing or moves to the next decision.
    /// </summary>
    [RelayCommand]
    private async Task SkipAsync()
    {
        if (CurrentTransaction == null)
            return;

        if (ShowAmazonMatchUI)
            SkipAmazonMatching();

        // Removes the head of the decision queue if there is one; an empty queue is left as is.
        if (_decisionQueue.TryPeek(out var currentItem))
        {
            _decisionQueue.Dequeue();
        }

        _userDecisions.Add(new UserDecision { TransactionId = CurrentTransaction.Id, Skip = true });
        SkippedCount++;

        // When AI processing paused on a similar match, the skip counts as one AI item handled and
        // AI processing resumes instead of the decision queue.
        if (IsPausedForSimilarMatch)
        {
            IsPausedForSimilarMatch = false;
            CurrentSimilarMatches = null;
            AiProcessedCount++;
            await ResumeAIForRemainingAsync();
            return;
        }

        await MoveToNextOrFinishAsync();
    }

    /// <summary>
    /// Recorded user decisions are applied in one batch only once the decision queue is empty,
    /// before the next account is loaded.
    /// </summary>
    private async Task MoveToNextOrFinishAsync()
    {
        if (_decisionQueue.Count > 0)
        {
            await LoadNextDecisionAsync();
        }
        else
        {
            await ApplyUserDecisionsAsync();

            if (_accountQueue.Count > 0)
            {
                await LoadNextAccountAsync();
                await ProcessCurrentAccountAsync();
            }
            else
            {
                CurrentPhase = AssistantPhase.Summary;
            }
        }
    }

    /// <summary>
    /// Returns the Id of the matching transaction in the target account, or null. With two or more
    /// candidates that share one payee the first wins; only differing payees ask the user.
    /// </summary>
    private async Task<Guid?> CheckForTransferMatchInAssistantAsync(Guid sourceTransactionId, Guid targetAccountId, decimal absoluteAmount, DateOnly sourceDate)
    {
        try
        {
            var candidates = await _mediator.Send(new FindTransferMatchCandidatesQuery(
                sourceTransactionId,
                targetAccountId,
                absoluteAmount,
                sourceDate));

            if (candidates.Count == 0)
                return null;

            if (candidates.Count == 1)
                return candidates[0].TransactionId;

            // Payees are trimmed, null counts as empty, and case is ignored, so "Rent " and "rent"
            // count as one payee.
            var distinctPayees = candidates
                .Select(c => (c.PayeeName ?? "").Trim())
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();

            if (distinctPayees.Count <= 1)
                return candidates[0].TransactionId;

            var sourceAccountName = CurrentTransaction?.AccountName ?? "";
            var sourcePayeeName = CurrentTransaction?.PayeeDisplayName ?? "";

            var classicLifetime = Avalonia.Application.Current?.ApplicationLifetime
                as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime;
            // Without a classic desktop main window there is no owner for the dialog, and the
            // method returns null.
            if (classicLifetime?.MainWindow is { } window)
            {
                var (result, matchId) = await TransferMatchConfirmationDialog.ShowAsync(
                    window, sourceAccountName, sourceDate, sourcePayeeName,
                    absoluteAmount, candidates);

                return result == TransferMatchResult.LinkMatch ? matchId : null;
            }

            return null;
        }
        catch (Exception ex)
        {
            // Any failure, including in the dialog, is logged and treated as no match.
            _logger.LogWarning(ex, "Failed to check for transfer match candidates in assistant");
            return null;
        }
    }

    #endregion

    #region Transfer review phase

    /// <summary>True when there is at least one pending transfer to review.</summary>
    public bool HasPendingTransfers => PendingTransfers.Count > 0;

    public int PendingTransferCount => PendingTransfers.Count;

    /// <summary>True when there is at least one confirmed transfer (for final summary).</summary>
    public bool HasConfirmedTransfers => ConfirmedTransferCount > 0;

    /// <summary>
    /// Persists the link with the negative side as outgoing: a source of -100 makes the source
    /// outgoing, while +100 or 0 makes the target outgoing.
    /// </summary>
    [RelayCommand]
    private async Task ConfirmTransferAsync(TransferLinkViewModel transfer)
    {
        if (transfer == null) return;

        _logger.LogInformation(
            "Confirming transfer: {Summary}",
            transfer.DisplaySummary);

        var sourceIsOutgoing = transfer.Source.Amount < 0;
        var result = await _mediator.Send(new ConfirmTransferMatchCommand(
            OutgoingTransactionId: sourceIsOutgoing ? transfer.SourceTransactionId : transfer.TargetTransactionId,
            IncomingTransactionId: sourceIsOutgoing ? transfer.TargetTransactionId : transfer.SourceTransactionId));

        // On failure the transfer stays in PendingTransfers and the counters are unchanged.
        if (result.Success)
        {
            PendingTransfers.Remove(transfer);
            ConfirmedTransferCount++;
            // Both sides' Ids are recorded as confirmed transfer transactions.
            _confirmedTransferTransactionIds.Add(transfer.SourceTransactionId);
            _confirmedTransferTransactionIds.Add(transfer.TargetTransactionId);
            // Only one action is remembered for undo, so a confirm clears any remembered reject.
            _lastConfirmedTransfer = transfer;
            _lastRejectedTransfer = null;
            OnPropertyChanged(nameof(CanUndoLastTransfer));
            UndoLastTransferActionCommand.NotifyCanExecuteChanged();

            _cacheInvalidationService?.InvalidateTransactions("TransferMatchConfirmed");
            _logger.LogInformation("Transfer confirmed successfully. {Count} pending remain.", PendingTransfers.Count);

            // The last confirmation leaves review; in ConfirmAllTransfersAsync this happens only
            // if every confirm succeeds.
            if (PendingTransfers.Count == 0)
            {
                await AdvanceFromTransferReviewAsync();
            }
        }
        else
        {
            _logger.LogWarning("Failed to confirm transfer: {Error}", result.ErrorMessage);
        }
    }

    /// <summary>
    /// Removes the transfer and counts it as rejected; the persisted-match lookup only decides
    /// which branch runs, and both branches update the same local state.
    /// </summary>
    [RelayCommand]
    private async Task RejectTransferAsync(TransferLinkViewModel transfer)
    {
        if (transfer == null) return;

        _logger.LogInformation(
            "Rejecting transfer: {Summary}",
            transfer.DisplaySummary);

        // Look up the corresponding persisted transfer match.
        var transferMatches = await _mediator.Send(new GetPendingTransferMatchesQuery(transfer.Source.AccountId));
        // Matches on both the source Id and the suggested target Id among the source account's
        // pending matches.
        var suggestion = transferMatches.FirstOrDefault(l =>
            l.TransactionId == transfer.SourceTransactionId &&
            l.SuggestedMatch?.TransactionId == transfer.TargetTransactionId);

        if (suggestion != null)
        {
            PendingTransfers.Remove(transfer);
            RejectedTransferCount++;
            _lastRejectedTransfer = transfer;
            _lastConfirmedTransfer = null;
            OnPropertyChanged(nameof(CanUndoLastTransfer));
            UndoLastTransferActionCommand.NotifyCanExecuteChanged();

            _logger.LogInformation("Transfer rejected. {Count} pending remain.", PendingTransfers.Count);
        }
        else
        {
            // Still count it as rejected even if we couldn't find the persisted match.
            PendingTransfers.Remove(transfer);
            RejectedTransferCount++;
            _lastRejectedTransfer = transfer;
            _lastConfirmedTransfer = null;
            OnPropertyChanged(nameof(CanUndoLastTransfer));
            UndoLastTransferActionCommand.NotifyCanExecuteChanged();
        }

        if (PendingTransfers.Count == 0)
        {
            await AdvanceFromTransferReviewAsync();
        }
    }

    /// <summary>
    /// Undoes only the single most recent confirm or reject, reinserting it at the top of the
    /// pending list and reversing its counter.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanUndoLastTransfer))]
    private void UndoLastTransferAction()
    {
        if (_lastConfirmedTransfer != null)
        {
            // Restore the confirmed transfer to the pending list.
            PendingTransfers.Insert(0, _lastConfirmedTransfer);
            ConfirmedTransferCount--;
            // Removes both sides' Ids that the confirm had recorded.
            _confirmedTransferTransactionIds.Remove(_lastConfirmedTransfer.SourceTransactionId);
            _confirmedTransferTransactionIds.Remove(_lastConfirmedTransfer.TargetTransactionId);

            _logger.LogInformation(
                "Undid confirm for transfer: {Summary}",
                _lastConfirmedTransfer.DisplaySummary);

            _lastConfirmedTransfer = null;
        }
        else if (_lastRejectedTransfer != null)
        {
            // Restore the rejected transfer to the pending list.
            PendingTransfers.Insert(0, _lastRejectedTransfer);
            RejectedTransferCount--;

            _logger.LogInformation(
                "Undid reject for transfer: {Summary}",
                _lastRejectedTransfer.DisplaySummary);

            _lastRejectedTransfer = null;
        }

        OnPropertyChanged(nameof(CanUndoLastTransfer));
        UndoLastTransferActionCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Confirms one at a time in order, awaiting each, over a copy because each success removes the
    /// item from PendingTransfers.
    /// </summary>
    [RelayCommand]
    private async Task ConfirmAllTransfersAsync()
    {
        _logger.LogInformation("Confirming all {Count} pending transfers", PendingTransfers.Count);

        // Process a copy of the collection so removals don't invalidate the loop.
        var snapshot = PendingTransfers.ToList();
        foreach (var transfer in snapshot)
        {
            await ConfirmTransferAsync(transfer);
        }
    }

    /// <summary>
    /// Every reject removes its item, so the last one always triggers the move out of review.
    /// </summary>
    [RelayCommand]
    private async Task RejectAllTransfersAsync()
    {
        _logger.LogInformation("Rejecting all {Count} pending transfers", PendingTransfers.Count);

        var snapshot = PendingTransfers.ToList();
        foreach (var transfer in snapshot)
        {
            await RejectTransferAsync(transfer);
        }
    }

    /// <summary>
    /// Leaves review with any remaining pending transfers unresolved.
    /// </summary>
    [RelayCommand]
    private async Task SkipTransferReviewAsync()
    {
        _logger.LogInformation("Skipping transfer review phase");
        await AdvanceFromTransferReviewAsync();
    }

    /// <summary>
    /// Backs the undo command's CanExecute; it is re-notified after each confirm, reject and undo.
    /// </summary>
    public bool CanUndoLastTransfer => _lastConfirmedTransfer != null || _lastRejectedTransfer != null;

    #endregion
}
