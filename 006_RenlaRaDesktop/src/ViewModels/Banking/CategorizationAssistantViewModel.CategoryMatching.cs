/*
 * Routes progress reports onto the UI thread, applies the user's category choice to the current
 * transaction in a categorization assistant, and asks a split coordinator for a category for one
 * split line. Choosing a category removes the pending suggestion from the front of the queue and
 * records a decision. If the choice is an account, it first looks for a matching transfer. It then
 * either resumes paused AI processing or moves on to the next transaction. A per-item busy flag
 * guards split suggestions and is reset in a finally block.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Banking.DTOs;
using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Application.Transactions.Coordinators;
using RenlaRa.Application.Transactions.DTOs;
using RenlaRa.Desktop.Controls;

namespace RenlaRa.Desktop.ViewModels.Banking;

internal sealed class DispatcherProgress<T> : IProgress<T>
{
     private readonly Action<T> _handler;

     public DispatcherProgress(Action<T> handler)
     {
          // Rejecting a null handler here means Report can call it without checking.
          _handler = handler ?? throw new ArgumentNullException(nameof(handler));
     }

     public void Report(T value)
     {
          // On the UI thread the handler runs at once; otherwise it is posted and not awaited, so
          // Report returns before the handler has run.
          if (Dispatcher.UIThread.CheckAccess())
          {
               _handler(value);
          }
          else
          {
               Dispatcher.UIThread.InvokeAsync(() => _handler(value));
          }
     }
}

public record CategoryOption(Guid Id, string DisplayName);
/// <summary>
/// IsSuccess is false when Category is null or empty.
/// </summary>
public record ActivityLogEntry(string Icon, string Payee, string Category, string? Detail = null)
{
     /// <summary>
     /// True when a category was assigned to the transaction.
     /// </summary>
     public bool IsSuccess => !string.IsNullOrEmpty(Category);
}

public partial class CategorizationAssistantViewModel : ViewModelBase
{
     [RelayCommand]
     private async Task MatchTransactionForCategoryAsync(object? parameter)
     {
          // An Amazon match is applied by creating its splits
          if (ShowAmazonMatchUI && SelectedAmazonMatch != null)
          {
               // Applying this match returns early, so no decision is recorded and the method does
               // not advance.
               await AutoCreateSplitsAsync();
               return;
          }

          // Check if this is a SimilarPayeeMatch click
          if (parameter is SimilarPayeeMatch similarMatch)
          {
               // A similar-payee match without a category leaves the current selection as it is,
               // and the method goes on with that selection.
               if (similarMatch.CategoryId.HasValue)
                    SelectedCategoryId = similarMatch.CategoryId;
          }

          // Without a transaction or a category, nothing is dequeued or recorded.
          if (CurrentTransaction == null || !SelectedCategoryId.HasValue)
               return;

          // Display path of the selected category
          var selectedPath = CategoryItems.FirstOrDefault(c => c.Id == SelectedCategoryId)?.DisplayName;
          DecisionItem? appliedSuggestion = null;
          // The front queue item is removed whatever category was chosen; its BankDescription
          // becomes the decision's payee pattern.
          if (_decisionQueue.TryPeek(out appliedSuggestion))
               _decisionQueue.Dequeue();

          var selectedCategoryItem = CategoryItems.FirstOrDefault(c => c.Id == SelectedCategoryId);
          // A "Account" type label marks a transfer, so SelectedCategoryId then holds an account
          // id rather than a category id.
          var isAccountTransfer = selectedCategoryItem?.TypeLabel == "Account";

          Guid? transferMatchTxId = null;
          if (isAccountTransfer && SelectedCategoryId.HasValue && CurrentTransaction != null)
          {
               // The amount is passed as an absolute value, so the sign of the transaction plays
               // no part in the match lookup.
               transferMatchTxId = await CheckForTransferMatchInAssistantAsync(
                    CurrentTransaction.Id,
                    SelectedCategoryId.Value,
                    Math.Abs(CurrentTransaction.Amount),
                    CurrentTransaction.Date);
          }

          // Save user decision for later persistence
          _userDecisions.Add(new UserDecision
          {
               TransactionId = CurrentTransaction!.Id,
               SelectedCategoryId = isAccountTransfer ? null : SelectedCategoryId,
               SelectedCategoryPath = selectedPath,
               RememberChoice = RememberChoice,
               PayeePattern = appliedSuggestion?.BankDescription,
               PayeeName = CurrentTransaction.PayeeDisplayName,
               BusinessType = IsTransactionTypeBusiness ? "Business" : "Personal",
               IsTransfer = isAccountTransfer,
               TransferAccountId = isAccountTransfer ? SelectedCategoryId : null,
               TransferMatchTransactionId = transferMatchTxId
          });
          // In the decision just added, a transfer stores a null category and keeps the selected
          // id as TransferAccountId. The counter rises once per recorded decision.
          UserDecisionCount++;

          // Resume AI processing if paused
          if (IsPausedForSimilarMatch)
          {
               // The pause is cleared and this transaction is counted as processed before
               // resuming; the return skips MoveToNextOrFinishAsync.
               IsPausedForSimilarMatch = false;
               CurrentSimilarMatches = null;
               AiProcessedCount++;
               await ResumeAIForRemainingAsync();
               return;
          }

          await MoveToNextOrFinishAsync();
     }
}

public partial class CategorizationAssistantViewModel : ViewModelBase
{
     /// <summary>
     /// Get AI suggestion for a split line item.
     /// </summary>
     private async Task GetSplitSuggestionAsync(SplitPreviewItemViewModel splitItem)
     {
          // The busy flag stops a second request for the same split while one is running.
          if (splitItem == null || CurrentTransaction == null || splitItem.IsCategorizingAI)
               return;

          try
          {
               splitItem.IsCategorizingAI = true;

               // Create a split request from the split item.
               // The user types each split's Amount as a positive number; restore the parent
               // transaction's sign so the request carries a signed amount.
               var sign = SplitSignForCurrentTransaction;
               // With a negative parent the sign is -1, so a typed 25.00 becomes -25.00; Math.Abs
               // means a typed -25.00 also gives -25.00.
               var splitRequest = new SplitLineRequest
               {
                    Description = splitItem.Description,
                    Amount = sign * Math.Abs(splitItem.Amount),
                    AmazonCategory = splitItem.AmazonCategory
               };

               // Sent as a one-item batch; with no _cts the default token cannot be cancelled.
               var suggestions = await _splitCoordinator.CategorizeSplitBatchAsync(
                    [splitRequest],
                    CurrentTransaction.AccountId,
                    CurrentTransaction.Date,
                    _cts?.Token ?? default,
                    progress: null);

               var suggestion = suggestions.FirstOrDefault();
               // Only a suggestion with a category and confidence of at least 0.3 is applied; at
               // 0.25 the split keeps its current category and "no suggestion" is logged.
               if (suggestion?.SuggestedCategoryId.HasValue == true && suggestion.Confidence >= 0.3m)
               {
                    splitItem.CategoryId = suggestion.SuggestedCategoryId;
                    // The name is taken from the suggested path, then the suggested name, then the
                    // full path of a loaded category with that id.
                    splitItem.CategoryName = suggestion.SuggestedCategoryPath ?? suggestion.SuggestedCategoryName ?? _allCategories.FirstOrDefault(c => c.Id == suggestion.SuggestedCategoryId)?.FullPath;
                    // Confidence is logged as a truncated percent: 0.876 becomes 87.
                    _logger.LogDebug("Suggested category for split '{Item}': '{Category}' ({Confidence}%, {Source})",
                         splitItem.Description, splitItem.CategoryName,
                         (int)(suggestion.Confidence * 100), suggestion.Source);
               }
               else
               {
                    _logger.LogDebug("No suggestion available for split '{Item}'", splitItem.Description);
               }
          }
          catch (Exception ex)
          {
               // Every exception, cancellation included, is logged and swallowed, so the split
               // simply stays uncategorized.
               _logger.LogWarning(ex, "Failed to get suggestion for split '{Item}'", splitItem.Description);
          }
          finally
          {
               // Resetting in finally lets the split be requested again after a success or a
               // failure.
               splitItem.IsCategorizingAI = false;
          }
     }
}

public class CategoryLookupItem
{
     public Guid Id { get; init; }
     public string Name { get; init; } = string.Empty;
     public string FullPath { get; init; } = string.Empty;
     public string LeafName { get; init; } = string.Empty;
     public bool IsIncome { get; init; }
     public bool IsExpense { get; init; }
     public bool IsAccount { get; init; }
}

/// <summary>
/// MatchPercent is a whole-number percentage.
/// </summary>
public record CategoryMatchItem(Guid CategoryId, string CategoryName, string FullPath, int MatchPercent);
