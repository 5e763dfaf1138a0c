using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using RenlaRa.Application.Accounts.Commands;
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Application.Accounts.Queries;
using RenlaRa.Application.Banking.Commands;
using RenlaRa.Application.Banking.DTOs;
using RenlaRa.Application.Banking.Services;
using RenlaRa.Application.Categories.Queries;
using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Application.Transactions;
using RenlaRa.Application.Transactions.DTOs;
using RenlaRa.Application.Transactions.Commands;
using RenlaRa.Infrastructure.AI;
using RenlaRa.Infrastructure.AI.Abstractions;
using RenlaRa.Infrastructure.AI.Models;
using RenlaRa.Desktop.Controls;
using MediatR;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using DomSpecs = RenlaRa.Domain.Banking.Specifications;

namespace RenlaRa.Desktop.ViewModels.Banking;

/// <summary>
/// ViewModel for guided categorization of pending transactions.
/// Processes transactions one at a time, waiting for user input.
/// </summary>
public partial class CategorizationAssistantViewModel : ViewModelBase
{
    /// <summary>
    /// The specification is stateless, so one static instance is shared across view models.
    /// </summary>
    private static readonly DomSpecs.AmazonTransactionSpecification _amazonSpec = new();
    /// <summary>
    /// These are the fixed choices for filtering categories by usage, shared by every instance.
    /// </summary>
    public static IReadOnlyList<string> CategoryUsageFilterOptions { get; } = new[] { "All", "Personal", "Business" };

    [RelayCommand]
    private async Task ApplySelectionAsync(object? parameter)
    {
        // Get the selected category from this ViewModel
        if (SelectedCategoryId == null)
        {
            // No category selected - ignore
            return;
        }

        // If we're paused for similar matches, apply the selected category to all matches
        if (IsPausedForSimilarMatch && CurrentSimilarMatches.Count > 0)
        {
            _logger.LogInformation("Applying category {CategoryId} to {Count} payees from similar matches",
                SelectedCategoryId, CurrentSimilarMatches.Count);

            // Show applying indicator
            IsApplyingCategory = true;

            // Find the payee display name from selected categories
            var selectedCategory = AvailableCategories.FirstOrDefault(c => c.Id == SelectedCategoryId);
            // Used only for display text when the id is not in AvailableCategories.
            var categoryName = selectedCategory?.Name ?? "chosen category";

            // Set the current payee to the first match so the user sees which payee we're reviewing
            CurrentPayee = CurrentSimilarMatches.First().PayeeDisplayName;
            // Shown while the batch runs, so the user sees progress instead of a suggestion.
            CurrentAISuggestion = $"Applying {categoryName}...";

            // Task.Yield gives the UI a chance to draw the indicator before the loop starts
            // sending commands.
            await Task.Yield(); // Let UI render

            // Apply category to all selected payees/transactions
            var appliedCount = 0;
            foreach (var match in CurrentSimilarMatches)
            {
                // Cancellation only ends the loop. The matching decision, the summary entry,
                // clearing the pause and moving to the next payee still run afterwards.
                if (_cts?.Token.IsCancellationRequested == true)
                {
                    break;
                }

                // Update current payee display so user sees what's being processed
                CurrentPayee = match.PayeeDisplayName;

                // Check if this is a transaction-only match (PayeeId is null)
                if (match.PayeeId == null)
                {
                    // Transaction-only match - apply category directly to transaction
                    _logger.LogDebug("Assigning category {CategoryId} to transaction {TransactionId} (no payee)",
                        SelectedCategoryId, match.TransactionIds.FirstOrDefault());

                    // Transaction-only matches send no command here. Their ids are only added to
                    // _categorized and recorded as a decision.
                    foreach (var txId in match.TransactionIds)
                    {
                        _categorized.Add(txId);
                    }

                    ActivityLog.Insert(0, new CategorizationActivityEntry(
                        "✓",
                        match.PayeeDisplayName,
                        selectedCategory?.FullPath ?? categoryName,
                        "direct"));

                    // First() throws if a match has no transaction ids. The log call above uses
                    // FirstOrDefault and would not throw.
                    _userDecisions.Add(new UserDecision
                    {
                        TransactionId = match.TransactionIds.First(),
                        SelectedCategoryId = SelectedCategoryId,
                        SelectedCategoryPath = selectedCategory?.FullPath ?? selectedCategory?.Name,
                        PayeeHandling = PayeeHandling.CreateNew,
                        RememberChoice = true, // Assume user wants to bulk assign
                        CategoryMethod = "manual"
                    });
                }
                else
                {
                    // Has PayeeId - assign to payee (which cascades to all transactions)
                    var result = await _mediator.Send(new AssignCategoryCommand(
                        match.PayeeId.Value,
                        SelectedCategoryId.Value));

                    // On failure the transaction ids are not marked categorized and no decision is
                    // recorded. Only a "✗" activity entry is added.
                    if (result.IsSuccess)
                    {
                        _logger.LogDebug("Assigned category {CategoryId} to payee {PayeeId} ({PayeeName})",
                            SelectedCategoryId, match.PayeeId, match.PayeeDisplayName);

                        // Mark all transactions for this payee as categorized
                        foreach (var txId in match.TransactionIds)
                        {
                            _categorized.Add(txId);
                        }

                        // Log to activity panel
                        ActivityLog.Insert(0, new CategorizationActivityEntry(
                            "✓",
                            match.PayeeDisplayName,
                            selectedCategory?.FullPath ?? categoryName,
                            "manual"));

                        // Record decision for rule creation
                        _userDecisions.Add(new UserDecision
                        {
                            TransactionId = match.TransactionIds.First(),
                            SelectedCategoryId = SelectedCategoryId,
                            SelectedCategoryPath = selectedCategory?.FullPath ?? selectedCategory?.Name,
                            PayeeId = match.PayeeId,
                            PayeeHandling = PayeeHandling.UseExisting,
                            RememberChoice = true, // Assume user wants to bulk assign
                            CategoryMethod = "manual"
                        });
                    }
                    else
                    {
                        _logger.LogWarning("Failed to assign category to payee {PayeeId}: {Error}",
                            match.PayeeId, result.Error?.Message);

                        // Log failure to activity panel
                        ActivityLog.Insert(0, new CategorizationActivityEntry(
                            "✗",
                            match.PayeeDisplayName,
                            null,
                            result.Error?.Message ?? "Failed"));
                    }
                }

                // The count goes up for every match reached, including failed payee assignments,
                // so the "payees" summary counts attempts, not successes. ProcessedCount is
                // overwritten with this running count rather than added to.
                appliedCount++;
                ProcessedCount = appliedCount;

                // Yield between operations so UI can update the displayed payee name
                await Task.Yield();
            }

            // Record the matching decision for cache recording
            _lastMatchingDecision = new PayeeMatchingDecision
            {
                RawPayeeText = CurrentTransaction?.RawDescription ?? CurrentTransaction?.RawPayee ?? "Unknown",
                MatchType = PayeeMatchType.MultiPayeeCategorization,
                ConfidenceLevel = "High",
                Confidence = 1.0m,
                SelectedPayeeId = null, // Multiple payees, not a single selection
                SelectedPayeeName = null,
                SelectedCategoryId = SelectedCategoryId,
                SelectedCategoryPath = selectedCategory?.FullPath ?? selectedCategory?.Name,
                WasNewCategory = false
            };

            // Log summary
            ActivityLog.Insert(0, new CategorizationActivityEntry(
                "✓",
                $"Applied {categoryName}",
                $"{appliedCount} payees",
                "batch"));

            _logger.LogInformation("Successfully applied category to {Count} payees", appliedCount);

            // Clear the paused state and continue
            IsPausedForSimilarMatch = false;
            // The matches are cleared here so that this batch branch is not taken again for the
            // next payee.
            CurrentSimilarMatches = Array.Empty<SimilarPayeeMatch>();

            // CRITICAL: Move to the next payee to avoid infinite loop!
            // The current payee (which initiated the similar match pause) must be marked as processed.
            MoveToNextPayee();
            // The batch path advances past the payee that triggered the pause before asking for
            // the next one. The single-transaction path below calls ProcessNextPayeeAsync without
            // MoveToNextPayee.
            await ProcessNextPayeeAsync();
            return;
        }

        // Security: CanApply must be true before save is allowed (FR1.2)
        if (!CanApply)
        {
            _logger.LogDebug("Apply blocked: CanApply is false");
            return;
        }

        // Normal single transaction application
        if (CurrentTransaction == null)
        {
            return;
        }

        _logger.LogInformation("Applying category {CategoryId} to payee {PayeeName}",
            SelectedCategoryId, CurrentPayee);

        // The current transaction id goes into _categorized before the next payee is loaded, so
        // the counter and the set stay in step.
        _categorized.Add(CurrentTransaction.Id);
        ProcessedCount++;
        await ProcessNextPayeeAsync();
    }

    [RelayCommand]
    private async Task SkipAsync()
    {
        if (CurrentTransaction == null)
        {
            return;
        }

        _logger.LogDebug("Skipping payee {PayeeName}", CurrentPayee);
        // A skip counts as skipped, not processed, and the transaction is not added to
        // _categorized.
        SkippedCount++;
        AddActivityLogEntry("—", CurrentPayee, null, "Skipped");
        MoveToNextPayee();
        await ProcessNextPayeeAsync();
    }

    [RelayCommand]
    private async Task ConfirmTransferAsync(TransferLinkViewModel? transferVm)
    {
        if (transferVm == null)
        {
            return;
        }

        _logger.LogInformation("Confirming transfer link {Id}", transferVm.Id);

        var result = await _mediator.Send(new ConfirmTransferLinkCommand(transferVm.Id));
        if (result.IsSuccess)
        {
            TransferLinks.Remove(transferVm);
            AddActivityLogEntry("✓", "Transfer Link", "Confirmed", $"Ret {transferVm.ReturnCount}");

            // Guid.Empty stands for "no payee". The return transaction is saved and the original
            // assigned only when there is a payee and a real category.
            var payeeId = transferVm.Match.PayeeId ?? Guid.Empty;
            var categoryId = transferVm.Match.CategoryId;
            // An uncategorized link gives nothing to assign, so only the confirmation itself is
            // kept.
            if (payeeId != Guid.Empty && categoryId != RenlaRa.Domain.Shared.ValueObjects.CategoryId.Uncategorized)
            {
                // First, assign the transfer category to the original transaction
                var transferPrimaryTxId = transferVm.OriginalTransaction.Match.SelectedMatch?.Transaction?.Id;
                // If the original has no selected match, the first matched transaction id is used.
                // FirstOrDefault gives Guid.Empty for an empty list, and that case is skipped
                // below.
                var originalTxId = transferPrimaryTxId ?? transferVm.Match.TransactionIds.FirstOrDefault();
                if (originalTxId != Guid.Empty)
                {
                    var assignResult = await _mediator.Send(new AssignTransactionCategoryCommand(originalTxId, categoryId));
                    if (assignResult.IsSuccess)
                    {
                        // Ids in _savedTransactionIds are what an undo of a confirmation uses to
                        // delete the saved return.
                        _savedTransactionIds.Add(originalTxId);
                        _logger.LogInformation("Assigned transfer category to original transaction {OriginalTxId}", originalTxId);
                    }
                    else
                    {
                        _logger.LogWarning("Failed to assign transfer category to original transaction {OriginalTxId}", originalTxId);
                    }
                }

                // Then save the return transaction with category
                var returnTransaction = transferVm.Match.Transaction;
                // The "TR-" prefix keeps the return's descriptions apart from the original
                // transaction's text. Without a return transaction a fixed marker is used.
                var returnRawDescription = returnTransaction != null
                    ? $"TR-{returnTransaction.RawDescription}"
                    : "TRANSFER_RETURN";
                var returnNarrativeText = returnTransaction != null
                    ? $"TR-{RenlaRa.Domain.Shared.NarrativeNormalizer.Normalize(returnTransaction.RawDescription, checkNumber: returnTransaction.CheckNumber).NormalizedNarrative}"
                    : "TRANSFER_RETURN";

                var saveResult = await _mediator.Send(new SaveMatchedTransactionCommand(
                    payeeId,
                    categoryId,
                    ReturnAccountId: transferVm.Match.ReturnAccountId,
                    RawDescription: returnRawDescription,
                    NormalizedDescription: returnNarrativeText,
                    TransactionDate: transferVm.Match.Date,
                    Amount: transferVm.Match.ReturnAmount,
                    CheckNumber: returnTransaction?.CheckNumber,
                    ExternalId: returnTransaction?.ExternalId,
                    ExternalIdType: returnTransaction?.ExternalIdType
                ));

                if (saveResult.IsSuccess)
                {
                    // The link was already removed after confirmation. Removing it again does
                    // nothing when it is absent.
                    TransferLinks.Remove(transferVm);
                    AddActivityLogEntry("✓", transferVm.Match.PayeeDisplayName, transferVm.Match.CategoryDisplayPath, "Return saved + original assigned");

                    // Track both transactions as saved
                    var savedId = typeof(RenlaRa.Application.Banking.Commands.SaveMatchedTransactionResult)
                        .GetProperty("TransactionId")?.GetValue(saveResult.Value) as Guid?;
                    if (savedId.HasValue)
                    {
                        _savedTransactionIds.Add(savedId.Value);
                    }
                }
                else
                {
                    _logger.LogWarning("Failed to save return transaction for payee {PayeeId}", payeeId);
                }
            }
        }
        else
        {
            _logger.LogWarning("Failed to confirm transfer link {Id}: {Error}", transferVm.Id, result.Error?.Message);
        }
    }

    [RelayCommand]
    private async Task RejectTransferAsync(TransferLinkViewModel? transferVm)
    {
        if (transferVm == null)
        {
            return;
        }

        _logger.LogInformation("Rejecting transfer link {Id}", transferVm.Id);

        var result = await _mediator.Send(new RejectTransferLinkCommand(transferVm.Id));
        if (result.IsSuccess)
        {
            TransferLinks.Remove(transferVm);
            AddActivityLogEntry("↩", "Transfer Link", "Same-account return", "Will post as normal transaction");
            // The toast names the original transaction's raw description so the user knows which
            // item goes back to normal processing.
            ShowToast($"Transfer link dismissed — {transferVm.OriginalTransaction.Transaction.RawDescription} will be processed as a normal transaction.", ToastType.Warning);
        }
        else
        {
            _logger.LogWarning("Failed to reject transfer link {Id}: {Error}", transferVm.Id, result.Error?.Message);
        }

        // Back to AI processing for remaining non-transfer items
        await ProcessNextPayeeAsync();
    }

    [RelayCommand(CanExecute = nameof(CanUndoLastTransfer))]
    private void UndoLastTransferAction()
    {
        // Exits when there is no recorded transfer action, so undo affects only the most recent
        // one.
        if (_lastTransferAction is not { } action)
        {
            return;
        }

        if (action.IsRejection)
        {
            // Re-add the rejected TransferLinkViewModel
            if (action.RejectedVm != null && !TransferLinks.Contains(action.RejectedVm))
            {
                TransferLinks.Add(action.RejectedVm);
            }
            _logger.LogInformation("Undo: Restored rejected transfer link {Id}", action.RejectedVm?.Id);
            AddActivityLogEntry("↩", "Transfer Link", "Undo", "Restored rejected transfer");
        }
        else
        {
            // Delete the saved return transaction and re-add the TransferLinkViewModel
            if (action.SavedTransactionId != null)
            {
                // The delete command is not awaited. Undo carries on and restores the link
                // whatever the outcome of the delete.
                _ = _mediator.Send(new DeleteTransactionCommand(action.SavedTransactionId.Value));
                _savedTransactionIds.Remove(action.SavedTransactionId.Value);
            }
            if (action.ConfirmedVm != null && !TransferLinks.Contains(action.ConfirmedVm))
            {
                TransferLinks.Add(action.ConfirmedVm);
            }
            // This reverses the count for the confirmation. The rejection branch does not change
            // ProcessedCount.
            ProcessedCount--;
            _logger.LogInformation("Undo: Reversed transfer confirmation {Id}", action.ConfirmedVm?.Id);
            AddActivityLogEntry("↩", "Transfer Link", "Undo", "Reversed transfer confirmation");
        }

        // Only one undo level is kept, so the action is cleared once it has been reversed.
        _lastTransferAction = null;
        // Raising the change for CanUndoLastTransfer lets the UI refresh the undo state now that
        // no action is held.
        OnPropertyChanged(nameof(CanUndoLastTransfer));
        ShowToast("Restored transfer link to review queue", ToastType.Info);
    }

    [RelayCommand]
    private async Task ConfirmAllTransfersAsync()
    {
        // With no links there is nothing to confirm, and AI processing is not resumed from here.
        if (TransferLinks.Count == 0)
        {
            return;
        }

        _logger.LogInformation("Confirming all {Count} transfer links", TransferLinks.Count);

        // The list is copied first because ConfirmTransferAsync removes items from TransferLinks,
        // and changing a collection while enumerating it throws.
        var toProcess = TransferLinks.ToList();
        foreach (var transferVm in toProcess)
        {
            await ConfirmTransferAsync(transferVm);
        }

        _logger.LogInformation("Confirmed all transfer links. {Remaining} remaining.", TransferLinks.Count);

        // After confirming all, resume AI processing
        if (TransferLinks.Count == 0)
        {
            await ProcessNextPayeeAsync();
        }
    }

    [RelayCommand]
    private async Task RejectAllTransfersAsync()
    {
        // With no links, nothing is rejected and processing is not resumed.
        if (TransferLinks.Count == 0)
        {
            return;
        }

        _logger.LogInformation("Rejecting all {Count} transfer links", TransferLinks.Count);

        var toProcess = TransferLinks.ToList();
        // RejectTransferAsync calls ProcessNextPayeeAsync itself, so it runs once per rejected
        // link and this method does not call it again.
        foreach (var transferVm in toProcess)
        {
            await RejectTransferAsync(transferVm);
        }

        _logger.LogInformation("Rejected all transfer links. {Remaining} remaining.", TransferLinks.Count);
    }

    [RelayCommand]
    private async Task SkipTransferReviewAsync()
    {
        // Links left pending stay in TransferLinks for a later review.
        _logger.LogInformation("Skipping review, leaving {Count} transfers pending", TransferLinks.Count);
        // Leave transfers as-is, resume AI processing for remaining non-transfer payees
        await ProcessNextPayeeAsync();
    }
}
