using RenlaRa.Application.Banking.DTOs;

namespace RenlaRa.Desktop.ViewModels.Banking;

public partial class CategorizationAssistantViewModel
{
    /// <summary>
    /// Walks the AI batch results from <see cref="_batchResultIndex"/>. Each suggestion with a
    /// category becomes a decision; a result without one is recorded as skipped. When a payee has
    /// similar, already categorized matches and <see cref="PauseOnSimilarMatches"/> is on, the run
    /// pauses on that result so the user decides (Skip or a chosen category resume it through
    /// ResumeAIForRemainingAsync). Once every result is handled, the decisions are applied and the
    /// run finishes.
    /// </summary>
    private async Task ApplyBatchResultsAsync()
    {
        if (_batchResults == null)
            return;

        while (_batchResultIndex < _batchResults.Count)
        {
            if (_cts?.IsCancellationRequested == true)
                break;

            var (decision, suggestion) = _batchResults[_batchResultIndex];
            var transaction = decision.Transaction;
            var payee = transaction.PayeeDisplayName ?? string.Empty;
            CurrentTransaction = transaction;
            CurrentPayee = payee;
            DecisionQueuePosition = _batchResultIndex + 1;

            if (PauseOnSimilarMatches && decision.SimilarMatches.Count > 0)
            {
                IsPausedForSimilarMatch = true;
                CurrentSimilarMatches = decision.SimilarMatches;
                SelectedCategoryId = suggestion.SuggestedCategoryId;
                CurrentAISuggestion = suggestion.SuggestedCategoryPath ?? suggestion.SuggestedCategoryName;
                CanApply = true;
                return;
            }

            if (suggestion.SuggestedCategoryId.HasValue)
            {
                _userDecisions.Add(new UserDecision
                {
                    TransactionId = transaction.Id,
                    SelectedCategoryId = suggestion.SuggestedCategoryId,
                    SelectedCategoryPath = suggestion.SuggestedCategoryPath,
                    PayeeName = transaction.PayeeDisplayName,
                    PayeePattern = decision.BankDescription,
                    CategoryMethod = "ai",
                    CategoryConfidence = suggestion.Confidence
                });
                AddActivityLogEntry("✓", payee, suggestion.SuggestedCategoryPath ?? suggestion.SuggestedCategoryName ?? string.Empty,
                    suggestion.ProviderName ?? suggestion.Source.ToString());
            }
            else
            {
                _userDecisions.Add(new UserDecision { TransactionId = transaction.Id, Skip = true });
                SkippedCount++;
                AddActivityLogEntry("—", payee, string.Empty, suggestion.Reasoning ?? "No suggestion");
            }

            AiProcessedCount++;
            _batchResultIndex++;
        }

        await ApplyUserDecisionsAsync();
        await FinishAIForRemainingAsync();
    }
}
