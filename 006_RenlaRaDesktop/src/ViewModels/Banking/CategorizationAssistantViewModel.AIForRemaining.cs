/*
 * Gathers the transactions still waiting in the decision queue and, when IncludeAllAccounts is
 * set, the pending transactions of every remaining account into one batch. Amazon transactions are
 * matched to orders first, and any matched ones are taken out of the batch. The rest go to the
 * processor service in a single batch call. Each returned suggestion is paired with its decision
 * item in _batchResults, and ApplyBatchResultsAsync walks that list starting at _batchResultIndex
 * 0. ResumeAIForRemainingAsync moves the index forward after a user decision, and
 * FinishAIForRemainingAsync resets the run state and switches to the Summary phase. A separate
 * helper turns a suggested category path into a known category using a chain of exact, mapped and
 * partial matches.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Amazon.Interfaces;
using RenlaRa.Application.Amazon.Queries;
using RenlaRa.Application.Banking.Commands;
using RenlaRa.Application.Banking.DTOs;
using RenlaRa.Application.Banking.Queries;
using RenlaRa.Application.Banking.Services;
using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Application.Categories.Queries;
using RenlaRa.Application.Transactions.DTOs;

namespace RenlaRa.Desktop.ViewModels.Banking;

public partial class CategorizationAssistantViewModel : ViewModelBase
{
    // ===== AI FOR REMAINING (BATCH MODE) =====

    [RelayCommand]
    private async Task UseAIForRemainingAsync()
    {
        // With nothing queued and no accounts left, the command returns before touching any
        // running, stop or progress state.
        if (_decisionQueue.Count == 0 && _accountQueue.Count == 0)
        {
            return;
        }

        _logger.LogInformation("Starting AI for remaining transactions (batch mode, IncludeAllAccounts={IncludeAll})", IncludeAllAccounts);

        IsRunningAIForRemaining = true;
        CanApply = false;
        CanStop = true;
        AiProcessedCount = 0;
        ActivityLog.Clear();
        OnPropertyChanged(nameof(HasActivityLog));
        ResetAmazonState();
        IsCategoringSplits = false;
        CurrentAISuggestion = "Preparing transactions...";
        // Each unopened account counts as ten transactions until the real count is known, so 3
        // queued decisions and 2 accounts give 23; the value is overwritten once the batch is
        // built.
        AiTotalCount = _decisionQueue.Count + _accountQueue.Count * 10;

        try
        {
            var itemsToProcess = new List<DecisionItem>();
            var allPendingDtos = new List<PendingTransactionDto>();
            // Captured before draining, because the loop below empties the queue.
            var hadQueuedDecisions = _decisionQueue.Count > 0;

            // Drain the decision queue, leaving out confirmed transfers
            while (_decisionQueue.TryDequeue(out var decision))
            {
                // Confirmed transfers are dequeued but not added, so they leave the queue without
                // going through AI.
                if (IsConfirmedTransfer(decision.Transaction.Id))
                {
                    _logger.LogDebug("Skipping confirmed transfer '{Payee}' from AI batch", decision.Transaction.PayeeDisplayName);
                }
                else
                {
                    itemsToProcess.Add(decision);
                }
            }

            // Logging only; the first kept item is whatever was at the head of the queue.
            if (hadQueuedDecisions && itemsToProcess.Count > 0)
            {
                _logger.LogInformation("Including current transaction '{Payee}' in batch (first of {Count})",
                    itemsToProcess[0].Transaction.PayeeDisplayName, itemsToProcess.Count);
            }

            // Maps each decision item to its pending DTO by Id, keeping queue order; items with no
            // pending entry are dropped, so allPendingDtos can be shorter than itemsToProcess.
            var queuedPendingDtos = itemsToProcess
                .Select(item => _pendingTransactions.FirstOrDefault(p => p.Id == item.Transaction.Id))
                .Where(p => p != null)
                .Cast<PendingTransactionDto>()
                .ToList();
            allPendingDtos.AddRange(queuedPendingDtos);

            // Gather transactions from the remaining accounts
            if (IncludeAllAccounts && _accountQueue.Count > 0)
            {
                // The account queue is drained only in this mode; otherwise its accounts stay
                // queued.
                _logger.LogInformation("Collecting transactions from {Count} remaining accounts", _accountQueue.Count);
                CurrentAISuggestion = $"Loading transactions from {_accountQueue.Count} accounts...";

                while (_accountQueue.TryDequeue(out var account))
                {
                    // Item2 is used as the account's display name, and Item3 holds its pending
                    // transactions.
                    AccountsProcessed++;
                    CurrentAccountName = account.Item2;
                    CurrentAISuggestion = "Loading from " + account.Item2 + "...";

                    // Only transactions that NeedsCategorization accepts join the batch.
                    var pendingForAccount = account.Item3.Where(NeedsCategorization).ToList();
                    if (pendingForAccount.Count > 0)
                    {
                        allPendingDtos.AddRange(pendingForAccount);
                        // Also added to _pendingTransactions and TotalTransactions, so these rows
                        // count like transactions loaded for the current account.
                        _pendingTransactions.AddRange(pendingForAccount);
                        TotalTransactions += pendingForAccount.Count;

                        foreach (var pending in pendingForAccount)
                        {
                            // Builds a display DTO from the pending row: the memo falls back to
                            // the merchant name, and the currency and business type are fixed
                            // strings.
                            var transactionDto = new TransactionDto
                            {
                                Id = pending.Id,
                                AccountId = pending.AccountId,
                                Date = DateOnly.FromDateTime(pending.Date),
                                PayeeDisplayName = pending.DisplayName,
                                PayeeOriginalName = pending.PayeeName,
                                Amount = pending.Amount,
                                Memo = pending.Memo ?? pending.MerchantName,
                                Status = pending.Status,
                                AccountName = account.Item2,
                                CurrencyCode = "USD",
                                BusinessType = "Personal"
                            };

                            // Account items start with no similar-payee matches, and the raw payee
                            // name serves as the bank description.
                            itemsToProcess.Add(new DecisionItem
                            {
                                Transaction = transactionDto,
                                SimilarMatches = new List<SimilarPayeeMatch>(),
                                BankDescription = pending.PayeeName
                            });
                        }

                        _logger.LogInformation("Added {Count} transactions from account '{Account}'", pendingForAccount.Count, account.Item2);
                    }
                }
            }

            // Match Amazon orders before sending the rest to AI
            if (MatchAmazonOrders && _amazonMatchingService != null)
            {
                var amazonTransactions = itemsToProcess.Where(i => CheckIsAmazonTransaction(i.Transaction)).ToList();
                if (amazonTransactions.Count > 0)
                {
                    CurrentAISuggestion = $"Processing {amazonTransactions.Count} Amazon transactions...";
                    // Adds back to allPendingDtos.Count, since the Amazon count is both added and
                    // subtracted.
                    AiTotalCount = amazonTransactions.Count + (allPendingDtos.Count - amazonTransactions.Count);

                    var amazonDates = amazonTransactions.Select(i => i.Transaction.Date).ToList();
                    var minDate = amazonDates.Min();
                    var maxDate = amazonDates.Max();

                    try
                    {
                        var syncSummary = await _mediator.Send(new GetAmazonSyncSummaryQuery(), _cts?.Token ?? default);
                        var lastSyncTime = syncSummary.LastSyncTime;
                        // With no recorded sync, the age becomes double.MaxValue, so the
                        // over-30-days branch below always fires.
                        var daysSinceSync = lastSyncTime.HasValue ? (DateTime.UtcNow - lastSyncTime.Value).TotalDays : double.MaxValue;
                        // True when the newest Amazon transaction falls within the last 30 days.
                        var hasRecentTransactions = maxDate >= DateOnly.FromDateTime(DateTime.UtcNow.AddDays(-30));

                        if (!lastSyncTime.HasValue || daysSinceSync > 30)
                        {
                            // If the last sync was 45 days ago, the message reads "last updated 45
                            // days ago"; if there was never a sync, it says the data was not
                            // imported.
                            AmazonStaleWarningMessage = !lastSyncTime.HasValue
                                ? $"Amazon data not imported. {amazonTransactions.Count} Amazon transactions may not match."
                                : $"Amazon data last updated {(int)daysSinceSync} days ago. Consider importing recent orders.";
                            _logger.LogWarning("Amazon data may be stale: LastSync={LastSync}, TransactionRange={MinDate}-{MaxDate}, AmazonTxCount={Count}",
                                lastSyncTime, minDate, maxDate, amazonTransactions.Count);
                        }
                        else if (hasRecentTransactions && lastSyncTime.Value < maxDate.ToDateTime(TimeOnly.MinValue))
                        {
                            // Reached when the sync is at most 30 days old but falls before the
                            // start of the newest transaction's date, for example a sync 10 days
                            // ago with an Amazon charge 3 days ago.
                            AmazonStaleWarningMessage = $"Amazon data ({lastSyncTime:MMM d}) may not include recent transactions.";
                            _logger.LogWarning("Amazon data may not cover recent transactions: LastSync={LastSync}, MaxTxDate={MaxDate}",
                                lastSyncTime, maxDate);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed freshness check is only logged, and Amazon matching still runs.
                        _logger.LogWarning(ex, "Failed to check Amazon data freshness");
                    }

                    CurrentAISuggestion = "Finding Amazon order matches...";
                    // Gets the full lists, not just the Amazon subset; every Id it reports as
                    // matched is removed from both lists, so those transactions never reach AI.
                    var amazonResult = await ProcessAmazonTransactionsInBatchAsync(itemsToProcess, allPendingDtos);

                    if (amazonResult.MatchedTransactionIds.Count > 0)
                    {
                        foreach (var matchedId in amazonResult.MatchedTransactionIds)
                        {
                            itemsToProcess.RemoveAll(i => i.Transaction.Id == matchedId);
                            allPendingDtos.RemoveAll(p => p.Id == matchedId);
                        }

                        _logger.LogInformation("Removed {Count} Amazon-matched transactions from AI batch, {Remaining} remaining",
                            amazonResult.MatchedTransactionIds.Count, allPendingDtos.Count);
                    }
                }
            }

            // Now the real number of rows going to AI, replacing the earlier estimate.
            AiTotalCount = allPendingDtos.Count;
            StartCategorizationTimer(allPendingDtos.Count);
            CurrentAISuggestion = $"Processing {allPendingDtos.Count} transactions with AI (batch mode)...";
            _logger.LogInformation("Total transactions to process: {Count}", allPendingDtos.Count);

            // Transaction Ids must be unique across queued and account items; a duplicate makes
            // ToDictionary throw, and the run ends through the general catch.
            var transactionLookup = itemsToProcess.ToDictionary(i => i.Transaction.Id, i => i.Transaction);
            DecisionQueueTotal = allPendingDtos.Count;

            // Current is a 1-based position in allPendingDtos, so Current = 3 shows the
            // transaction for allPendingDtos[2].
            var progress = new DispatcherProgress<(int Current, int Total, string Payee, string Step)>(p =>
            {
                AiProcessedCount = p.Current;
                CurrentPayee = p.Payee;
                DecisionQueuePosition = p.Current;

                // The range check skips Current = 0 and positions past the list, leaving
                // CurrentTransaction unchanged.
                if (p.Current > 0 && p.Current <= allPendingDtos.Count)
                {
                    var pending = allPendingDtos[p.Current - 1];
                    if (transactionLookup.TryGetValue(pending.Id, out var transaction))
                    {
                        CurrentTransaction = transaction;
                    }
                }

                // Without a step, only the payee is shown; otherwise the step is prefixed, as in
                // "Researching Payee".
                CurrentAISuggestion = string.IsNullOrEmpty(p.Step) ? p.Payee : p.Step + " " + p.Payee;
            });

            // The batch call runs via Task.Run, and the token comes from _cts when one exists, so
            // Close can cancel it.
            var batchSuggestions = await Task.Run(() => _processorService.GetBatchSuggestionsAsync(
                allPendingDtos, progress, UseResearchAndCloudFallback, _cts?.Token ?? default));

            _batchResults = new List<(DecisionItem decision, TransactionSuggestion suggestion)>();
            // Keyed by the transaction Id of each returned DTO, so suggestions can be matched back
            // to decision items.
            var suggestionLookup = batchSuggestions.ToDictionary(r => r.Item1.Id, r => r.Item2);

            // Results follow itemsToProcess order; items without a suggestion, such as those with
            // no pending DTO, are skipped.
            foreach (var item in itemsToProcess)
            {
                if (suggestionLookup.TryGetValue(item.Transaction.Id, out var suggestion))
                {
                    _batchResults.Add((item, suggestion));
                }
            }

            _logger.LogInformation("Batch processing complete: {Count} results", _batchResults.Count);
            // ApplyBatchResultsAsync begins at the first paired result; Resume advances this
            // index.
            _batchResultIndex = 0;
            await ApplyBatchResultsAsync();
        }
        catch (OperationCanceledException)
        {
            // A cancelled batch still ends in the Summary phase rather than leaving the assistant
            // in running mode.
            _logger.LogInformation("AI for remaining was cancelled");
            // On cancellation or error, the run still ends in the Summary phase and the running,
            // stop and Amazon state is reset.
            await FinishAIForRemainingAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error during AI for remaining");
            await FinishAIForRemainingAsync();
        }
    }

    /// <summary>
    /// Called after the user decides on a paused result: the index moves past that result, and
    /// applying continues from the next one.
    /// </summary>
    private async Task ResumeAIForRemainingAsync()
    {
        _logger.LogInformation("Resuming AI for remaining after user decision");
        CanApply = false;
        CurrentAISuggestion = "Continuing...";
        _batchResultIndex++;
        await ApplyBatchResultsAsync();
    }

    /// <summary>
    /// Clears running, stop, timer, suggestion, pause, batch and Amazon state, then shows the
    /// Summary phase; it completes synchronously.
    /// </summary>
    private Task FinishAIForRemainingAsync()
    {
        IsRunningAIForRemaining = false;
        CanStop = false;
        StopCategorizationTimer();
        CurrentAISuggestion = null;
        CurrentSimilarMatches = null;
        IsPausedForSimilarMatch = false;
        _batchResults = null;
        ResetAmazonState();
        IsCategoringSplits = false;
        CurrentPhase = AssistantPhase.Summary;
        return Task.CompletedTask;
    }

    [RelayCommand]
    private void Close()
    {
        // Cancels any batch in flight before raising CloseRequested.
        _cts?.Cancel();
        StopCategorizationTimer();
        CloseRequested?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Copies the assistant's progress counters and current payee and step onto the bound
    /// properties.
    /// </summary>
    private void OnProgressUpdate(AssistantProgressUpdate update)
    {
        ProcessedCount = update.Current;
        CurrentPayee = update.CurrentPayee;
        CurrentStep = update.CurrentStep;
        RuleMatchedCount = update.RuleMatchCount;
        HistoryMatchedCount = update.HistoryMatchCount;
    }

    // ===== CATEGORY RESOLUTION =====

    private CategorySummaryDto? ResolveCategoryFromPath(string? suggestedPath)
    {
        // Returns null when there is no suggested path or no loaded categories.
        if (string.IsNullOrEmpty(suggestedPath) || _allCategories == null || _allCategories.Count == 0)
        {
            return null;
        }

        // Exact match on full path or name
        var match = _allCategories.FirstOrDefault(c =>
            c.FullPath.Equals(suggestedPath, StringComparison.OrdinalIgnoreCase) ||
            c.Name.Equals(suggestedPath, StringComparison.OrdinalIgnoreCase));
        if (match != null)
        {
            return match;
        }

        // Try the mapped XGBoost category
        var mappedPath = MapXGBoostCategory(suggestedPath);
        // The mapped name is tried only when the table changed it, first as a full path, then as a
        // name, then as a path suffix; for example, "Gas" becomes "Gas & Fuel" and can match a
        // category whose path ends in ":Gas & Fuel".
        if (mappedPath != suggestedPath)
        {
            match = _allCategories.FirstOrDefault(c => c.FullPath.Equals(mappedPath, StringComparison.OrdinalIgnoreCase));
            if (match != null)
            {
                return match;
            }

            match = _allCategories.FirstOrDefault(c => c.Name.Equals(mappedPath, StringComparison.OrdinalIgnoreCase));
            if (match != null)
            {
                return match;
            }

            match = _allCategories.FirstOrDefault(c => c.FullPath.EndsWith(":" + mappedPath, StringComparison.OrdinalIgnoreCase));
            if (match != null)
            {
                return match;
            }
        }

        // Parent:Child paths
        if (suggestedPath.Contains(':'))
        {
            // Only the first two segments are used, so "A:B:C" is matched as parent "A" and child
            // "B".
            var parts = suggestedPath.Split(':');
            var parentName = parts[0];
            var childName = parts[1];

            // Loose match: the parent only has to appear somewhere in the full path and the child
            // somewhere in the name.
            match = _allCategories.FirstOrDefault(c =>
                c.FullPath.Contains(parentName, StringComparison.OrdinalIgnoreCase) &&
                c.Name.Contains(childName, StringComparison.OrdinalIgnoreCase));
            if (match != null)
            {
                return match;
            }

            // Falls back to any category whose name contains the child segment, whatever its
            // parent.
            match = _allCategories.FirstOrDefault(c =>
                c.Name.StartsWith(childName, StringComparison.OrdinalIgnoreCase) ||
                c.Name.Contains(childName, StringComparison.OrdinalIgnoreCase));
            if (match != null)
            {
                return match;
            }
        }

        // Matches a category whose full path ends with the suggestion as its last segment or
        // segments.
        match = _allCategories.FirstOrDefault(c => c.FullPath.EndsWith(":" + suggestedPath, StringComparison.OrdinalIgnoreCase));
        if (match != null)
        {
            return match;
        }

        // Last resort is a name-prefix match; null if no category starts with the suggestion.
        return _allCategories.FirstOrDefault(c => c.Name.StartsWith(suggestedPath, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// A fixed rename table from model category names to this app's names; unlisted paths pass
    /// through unchanged. "Food &amp; Dining:Fast Food" maps to itself, so the resolver's
    /// mapped-path branch is skipped for it.
    /// </summary>
    private static string MapXGBoostCategory(string xgboostPath)
    {
        return xgboostPath switch
        {
            "Shopping:Groceries" => "Food & Dining:Groceries",
            "Transportation:Gas" => "Transportation:Gas & Fuel",
            "Income:Salary" => "Income:Salary & Wages",
            "Food & Dining:Coffee Shops" => "Food & Dining:Coffee & Cafes",
            "Food & Dining:Fast Food" => "Food & Dining:Fast Food",
            "Food & Dining:Delivery" => "Food & Dining:Food Delivery",
            "Entertainment:Streaming" => "Entertainment:Streaming Services",
            "Entertainment:Gaming" => "Entertainment:Games & Apps",
            "Healthcare:Pharmacy" => "Healthcare:Pharmacy & Prescriptions",
            "Financial:Banking" => "Transfers",
            "Charitable Giving:Donations" => "Gifts & Donations:Charitable Donations",
            "Shopping:Online" => "Shopping",
            "Bills & Utilities:Utilities" => "Utilities:Internet",
            "Coffee Shops" => "Coffee & Cafes",
            "Gas" => "Gas & Fuel",
            "Streaming" => "Streaming Services",
            "Gaming" => "Games & Apps",
            "Online" => "Shopping",
            "Utilities" => "Internet",
            "Banking" => "Transfers",
            _ => xgboostPath
        };
    }
}
