/*
 * Runs the transfer-detection step of the categorization assistant and chooses which phase comes
 * after it. RunTransferDetectionAsync asks the mediator to match transfers across all accounts and
 * adds the auto-confirmed matches to ConfirmedTransferCount. When some matches still need review,
 * it fills PendingTransfers through LoadPendingTransfersAsync. AdvanceFromTransferReviewAsync then
 * caches the confirmed transfer transaction IDs that IsConfirmedTransfer looks up. It moves on to
 * decisions, AI processing, the next account or the summary, checked in that order.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Banking.Commands;
using RenlaRa.Application.Banking.DTOs;
using RenlaRa.Application.Banking.Queries;
using RenlaRa.Application.Transactions.DTOs;

namespace RenlaRa.Desktop.ViewModels.Banking;

public partial class CategorizationAssistantViewModel : ViewModelBase
{
    #region Transfer Detection Phase

    /// <summary>
    /// Cancellation and failures are logged and not rethrown, so the caller carries on; the finally
    /// block clears the busy flag and message in every case.
    /// </summary>
    private async Task RunTransferDetectionAsync(CancellationToken ct)
    {
        CurrentPhase = AssistantPhase.TransferDetection;
        IsDetectingTransfers = true;
        TransferDetectionMessage = "Analyzing transactions for inter-account transfers...";

        try
        {
            // Run transfer matching across ALL accounts (null = no filter)
            List<Guid>? allAccountIds = null;
            _logger.LogInformation("Transfer detection using all accounts");

            // A threshold of 95 decides which matches are confirmed without review; the others
            // come back counted in PendingReview.
            var result = await _mediator.Send(new RunTransferMatchingCommand(
                AccountIds: allAccountIds,
                StartDate: null,
                EndDate: null,
                AutoConfirmThreshold: 95), ct);

            _logger.LogInformation(
                "Transfer detection complete: {Analyzed} analyzed, {Matched} matches, {AutoConfirmed} auto-confirmed, {Pending} pending",
                result.TransactionsAnalyzed, result.MatchesFound, result.AutoConfirmed, result.PendingReview);

            // The count is added to rather than assigned, so totals from repeated runs build up.
            ConfirmedTransferCount += result.AutoConfirmed;

            // Load pending matches for manual review
            if (result.PendingReview > 0)
            {
                await LoadPendingTransfersAsync(ct);
            }
        }
        catch (OperationCanceledException)
        {
            _logger.LogInformation("Transfer detection cancelled");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Transfer detection failed: {Message}", ex.Message);
        }
        finally
        {
            IsDetectingTransfers = false;
            TransferDetectionMessage = string.Empty;
        }
    }

    private async Task LoadPendingTransfersAsync(CancellationToken ct)
    {
        // The list is cleared first, so a reload replaces the entries instead of adding
        // duplicates.
        PendingTransfers.Clear();

        // The minimum confidence of 60 is lower than the 95 used for auto-confirmation, so
        // mid-confidence matches reach manual review.
        var suggestions = await _mediator.Send(new GetPendingTransferMatchesQuery(
            AccountId: null,
            MinConfidence: 60), ct);

        foreach (var suggestion in suggestions)
        {
            // Suggestions without a suggested match are skipped, so the logged count can be
            // smaller than the number of suggestions returned.
            if (suggestion.SuggestedMatch != null)
            {
                PendingTransfers.Add(new TransferLinkViewModel(suggestion));
            }
        }

        _logger.LogInformation("Loaded {Count} pending transfer matches for review", PendingTransfers.Count);
    }

    private async Task AdvanceFromTransferReviewAsync()
    {
        _logger.LogInformation(
            "Transfer review complete: {Confirmed} confirmed, {Rejected} rejected",
            ConfirmedTransferCount, RejectedTransferCount);

        // Bulk-load transfer-confirmed transaction IDs so Auto-Categorized counts include them
        if (ConfirmedTransferCount > 0)
        {
            // The account IDs come from the transactions waiting for categorization, so only their
            // confirmed transfers are fetched.
            var accountIds = _pendingTransactions.Select(t => t.AccountId).Distinct().ToList();
            var confirmedIds = await _mediator.Send(new GetConfirmedTransferTransactionIdsQuery(accountIds));
            foreach (var id in confirmedIds)
                _confirmedTransferTransactionIds.Add(id);
        }

        // Check if there are decisions pending
        if (_decisionQueue.Count > 0)
        {
            _logger.LogInformation("Transitioning to Decisions phase");
            CurrentPhase = AssistantPhase.Decisions;
            await LoadNextDecisionAsync();
        }
        // Check if there are AI requests
        else if (_aiRequests.Count > 0)
        {
            _logger.LogInformation("Transitioning to AIProcessing phase");
            CurrentPhase = AssistantPhase.AIProcessing;
            await ProcessAIRequestsAsync();
        }
        // Check for more accounts (single account = queue is empty, skip)
        else if (_accountQueue.Count > 0)
        {
            // Moves to the next queued account and processes it before any summary is shown.
            await LoadNextAccountAsync();
            await ProcessCurrentAccountAsync();
        }
        else
        {
            _logger.LogInformation("Transitioning to Summary phase");
            CurrentPhase = AssistantPhase.Summary;
        }
    }

    /// <summary>
    /// Answers only from the cache filled in AdvanceFromTransferReviewAsync and does not query the
    /// mediator.
    /// </summary>
    private bool IsConfirmedTransfer(Guid transactionId)
    {
        return _confirmedTransferTransactionIds.Contains(transactionId);
    }

    #endregion
}
