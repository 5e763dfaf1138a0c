using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Banking.Coordinators;
using RenlaRa.Application.Banking.DTOs;
using RenlaRa.Application.Categories.Commands.CreateCategory;
using RenlaRa.Application.Categories.DTOs;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using RenlaRa.Domain.Categorization;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.Services.Banking;
using RenlaRa.Application.Transactions.DTOs;
using RenlaRa.Domain.Banking.Specifications;

namespace RenlaRa.Desktop.ViewModels.Banking;

/// <summary>
/// View model for the Categorization Assistant dialog.
/// Orchestrates prepare-review-apply flow using service layer.
/// </summary>
public partial class CategorizationAssistantViewModel : ViewModelBase
{
    /// <summary>
    /// Loads the next transaction for the decision phase.
    /// </summary>
    private async Task LoadNextDecisionAsync()
    {
        // Skip confirmed transfers in the decision queue
        while (_decisionQueue.TryPeek(out var peekItem) && IsConfirmedTransfer(peekItem.Transaction.Id))
        {
            // Confirmed transfers are dropped before the position is computed, so they still count
            // toward the total but are passed over without being shown.
            _decisionQueue.Dequeue();
            _logger.LogDebug("Skipping confirmed transfer transaction '{Payee}' from decision queue",
                peekItem.Transaction.PayeeDisplayName);
        }

        // The peek does not remove the item; the queue only shrinks once a decision is recorded,
        // so reloading shows the same transaction again.
        if (!_decisionQueue.TryPeek(out var item))
        {
            _logger.LogInformation("Decision queue empty after skipping confirmed transfers, advancing to next phase");
            // All decisions done for this account
            await MoveToNextOrFinishAsync();
            return;
        }

        // Position is 1-based and counts items already removed; with 10 queued in total and 7
        // still waiting, this shows 4 of 10. The current item stays in the queue while it is
        // shown, which is why the +1 is needed.
        DecisionQueuePosition = DecisionQueueTotal - _decisionQueue.Count + 1;
        CurrentTransaction = item.Transaction;
        // Per-transaction state is cleared before the carry-over check so a choice from the
        // previous transaction can never leak into this one.
        RememberChoice = false;
        SelectedOption = null;
        SelectedCategoryId = null;
        AiErrorMessage = null;
        CanApply = true;

        // Check for a prior decision with the same payee to carry over the category
        var currentPayeeName = item.Transaction.PayeeDisplayName ?? item.Transaction.PayeeOriginalName;
        // Without a payee name only the bank description could match, and that comparison is not
        // attempted here, so nameless transactions fall through to AI.
        if (!string.IsNullOrEmpty(currentPayeeName))
        {
            // LastOrDefault makes the most recent matching decision win when the same payee was
            // categorized differently earlier in the session. Skipped decisions and decisions
            // without a category never carry over.
            var priorDecisionWithCategory = _userDecisions.LastOrDefault(d =>
                d.SelectedCategoryId.HasValue && !d.Skip &&
                (string.Equals(d.PayeeName, currentPayeeName, StringComparison.OrdinalIgnoreCase) ||
                 string.Equals(d.PayeePattern, item.BankDescription, StringComparison.OrdinalIgnoreCase)));

            if (priorDecisionWithCategory is not null)
            {
                SelectedCategoryId = priorDecisionWithCategory.SelectedCategoryId;
                _logger.LogInformation("Carried over category '{Category}' from prior decision for payee '{Payee}'",
                    priorDecisionWithCategory.SelectedCategoryPath, currentPayeeName);
            }
        }

        IsTransactionTypeBusiness = CurrentTransaction?.BusinessType == "Business";
        ResetAmazonState();

        _logger.LogInformation("Loaded decision {Position} of {Total}: '{Payee}'",
            DecisionQueuePosition, DecisionQueueTotal, item.Transaction.PayeeDisplayName);

        // Check if this is an Amazon transaction and has Amazon data
        if (MatchAmazonOrders && _amazonMatchingService is not null)
        {
            IsCurrentTransactionAmazon = CheckIsAmazonTransaction(CurrentTransaction);

            if (IsCurrentTransactionAmazon && CurrentTransaction is not null)
            {
                _logger.LogInformation("Detected Amazon transaction: '{Payee}'", CurrentTransaction.PayeeDisplayName);

                await CheckAmazonDataAvailabilityAsync(CurrentTransaction.Date);

                if (HasAmazonDataForDate)
                {
                    // Has Amazon data - show matching UI first (don't auto-categorize)
                    await FindAmazonMatchesAsync();
                    // Returning here means neither the carried-over category nor AI is applied
                    // over the match UI; categorization waits for the user's choice on the order
                    // matches.
                    return; // Don't auto-categorize yet - wait for user decision
                }
            }
        }

        // Auto-categorize if no category already assigned from a prior decision
        if (SelectedCategoryId is null)
        {
            // AI runs only when no category was carried over, so a prior user decision always
            // takes precedence over a suggestion.
            await AutoCategorizeCurrentAsync();
        }
    }

    /// <summary>
    /// Auto-categorizes the current transaction using AI for immediate feedback.
    /// </summary>
    private async Task AutoCategorizeCurrentAsync()
    {
        if (CurrentTransaction is null || _processorService is null)
        {
            return;
        }

        _logger.LogDebug("Auto-categorizing transaction '{Payee}'", CurrentTransaction.PayeeDisplayName);
        await CategorizeCurrentTransactionAsync(showErrors: false);
    }

    /// <summary>
    /// Runs AI categorization for the current transaction.
    /// When showErrors is true, shows an error message if categorization fails.
    /// </summary>
    private async Task CategorizeCurrentTransactionAsync(bool showErrors)
    {
        if (CurrentTransaction is null || _processorService is null)
        {
            return;
        }

        IsAIProcessingCurrent = true;
        AiErrorMessage = null;

        try
        {
            var pending = _pendingTransactions.FirstOrDefault(p => p.Id == CurrentTransaction.Id);
            if (pending is null)
            {
                if (showErrors)
                {
                    AiErrorMessage = $"Can't find transaction data for {CurrentTransaction.PayeeDisplayName}";
                }
                _logger.LogWarning("Could not find pending DTO for categorization");
                return;
            }

            // With no cancellation source this runs with an uncancellable token.
            var suggestion = await _processorService.GetSuggestionAsync(pending, _cts?.Token ?? default);

            // If SuggestedCategoryId is null but we have a path, resolve it
            if (suggestion.SuggestedCategoryId is null && !string.IsNullOrEmpty(suggestion.SuggestedCategoryPath))
            {
                // Try exact full path or name match first
                var cat = _allCategories.FirstOrDefault(c =>
                    c.FullPath.Equals(suggestion.SuggestedCategoryPath, StringComparison.OrdinalIgnoreCase) ||
                    c.Name.Equals(suggestion.SuggestedCategoryPath, StringComparison.OrdinalIgnoreCase));

                // Also check if path is just the leaf name (no parent)
                if (cat is null && !suggestion.SuggestedCategoryPath.Contains(':'))
                {
                    // A bare leaf name is matched against the last path segment, so "Groceries"
                    // finds "Food:Groceries". If several categories end with that name, the first
                    // in list order is taken.
                    cat = _allCategories.FirstOrDefault(c =>
                        c.FullPath.EndsWith(":" + suggestion.SuggestedCategoryPath, StringComparison.OrdinalIgnoreCase));
                }

                if (cat is not null)
                {
                    _logger.LogDebug("Resolved category '{Path}' to ID {Id} ({FullPath})",
                        suggestion.SuggestedCategoryPath, cat.Id, cat.FullPath);
                    // The suggestion is rebuilt with the resolved ID so the confidence check below
                    // handles ID and path suggestions the same way.
                    suggestion = suggestion with { SuggestedCategoryId = cat.Id };
                }
            }

            // Suggestions below 0.3 confidence are treated as no suggestion; an ID resolved from
            // the path above also has to clear this bar.
            if (suggestion.SuggestedCategoryId is not null && suggestion.Confidence >= 0.3m)
            {
                SelectedCategoryId = suggestion.SuggestedCategoryId;
                _logger.LogInformation("AI categorized '{Payee}' as '{Category}' ({Confidence}% confidence, source: {Source})",
                    CurrentTransaction.PayeeDisplayName,
                    suggestion.SuggestedCategoryPath ?? suggestion.SuggestedCategoryName,
                    (int)(suggestion.Confidence * 100),
                    suggestion.Source);
            }
            else if (suggestion.IsNewCategorySuggestion && !string.IsNullOrWhiteSpace(suggestion.SuggestedCategoryName)
                     && suggestion.Confidence >= 0.3m)
            {
                var closestMatches = FindClosestCategories(suggestion.SuggestedCategoryName);
                if (closestMatches.Count > 0)
                {
                    var names = string.Join(", ", closestMatches.Select(m => m.FullPath));
                    CurrentAISuggestion = $"AI suggests \"{suggestion.SuggestedCategoryName}\" — closest existing: {names}";
                    // The highest-ranked existing category is preselected instead of creating a
                    // new one; the user still has to confirm it.
                    SelectedCategoryId = closestMatches[0].Id;
                    _logger.LogInformation("AI suggested new category '{Category}' for '{Payee}' but found {Count} close matches: {Matches}",
                        suggestion.SuggestedCategoryName, CurrentTransaction.PayeeDisplayName, closestMatches.Count, names);
                }
                else
                {
                    CurrentAISuggestion = $"AI suggests new category \"{suggestion.SuggestedCategoryName}\" — no close match found. Use the category picker to create it.";
                    _logger.LogInformation("AI suggested new category '{Category}' for '{Payee}' with no close matches",
                        suggestion.SuggestedCategoryName, CurrentTransaction.PayeeDisplayName);
                }
            }
            else
            {
                if (showErrors)
                {
                    var payee = CurrentTransaction.PayeeDisplayName ?? CurrentTransaction.PayeeOriginalName ?? "this transaction";
                    AiErrorMessage = $"Can't find a category for \"{payee}\"";
                }
                _logger.LogDebug("AI could not find a category for '{Payee}'", CurrentTransaction.PayeeDisplayName);
            }
        }
        catch (Exception ex)
        {
            // Failures are always logged but only shown to the user when showErrors is set, so
            // automatic categorization on load stays silent.
            _logger.LogWarning(ex, "AI categorization failed for '{Payee}'", CurrentTransaction.PayeeDisplayName);
            if (showErrors)
            {
                AiErrorMessage = $"AI error: {ex.Message}";
            }
        }
        finally
        {
            // Always cleared, including after an early return or an exception, so the busy
            // indicator never stays on.
            IsAIProcessingCurrent = false;
        }
    }

    /// <summary>
    /// Creates a new category from an AI suggestion.
    /// If parentCategoryName is provided, checks if parent exists first, creating it if needed.
    /// </summary>
    private async Task<Guid?> CreateCategoryFromSuggestionAsync(string categoryName, string? parentCategoryName, decimal transactionAmount)
    {
        try
        {
            // Check if category already exists
            var existingCategory = _allCategories.FirstOrDefault(c =>
                c.Name.Equals(categoryName, StringComparison.OrdinalIgnoreCase) ||
                c.FullPath.Equals(categoryName, StringComparison.OrdinalIgnoreCase));

            if (existingCategory is not null)
            {
                _logger.LogDebug("Category '{Name}' already exists with ID {Id}", categoryName, existingCategory.Id);
                // A match on either the bare name or the full path is reused, so a name that
                // already exists anywhere in the tree creates nothing new.
                return existingCategory.Id;
            }

            // Determine category type from name
            var categoryType = DetermineCategoryType(categoryName, transactionAmount);

            // If parent specified, check if it exists or create it
            Guid? parentId = null;
            if (!string.IsNullOrWhiteSpace(parentCategoryName))
            {
                var existingParent = _allCategories.FirstOrDefault(c =>
                    c.Name.Equals(parentCategoryName, StringComparison.OrdinalIgnoreCase));

                if (existingParent is not null)
                {
                    parentId = existingParent.Id;
                    // Update category type based on parent
                    if (Enum.TryParse<CategoryType>(existingParent.Type, out var parentType))
                    {
                        // An existing parent's type overrides the type guessed from the name,
                        // keeping a child in the same income or expense group as its parent. An
                        // unparseable parent type keeps the guessed one.
                        categoryType = parentType;
                    }
                }
                else
                {
                    // Create parent category first as Standard so it can have subcategories
                    var parentRequest = new CreateCategoryRequest
                    {
                        Name = parentCategoryName,
                        Type = categoryType,
                        UsageType = Domain.Categorization.CategoryUsageType.Either
                    };

                    // A missing parent gets the type guessed from the child's name, and it is
                    // created before the child because the child needs its ID.
                    parentId = await _mediator.Send(new CreateCategoryCommand(parentRequest));
                    _logger.LogInformation("Created parent category '{Name}' with ID {Id}", parentCategoryName, parentId);
                }
            }

            // Create the category (Standard so it can be used for transaction categorization)
            var request = new CreateCategoryRequest
            {
                Name = categoryName,
                ParentId = parentId,
                Type = categoryType,
                UsageType = Domain.Categorization.CategoryUsageType.Either
            };

            var newCategoryId = await _mediator.Send(new CreateCategoryCommand(request));

            _logger.LogInformation("Created new category '{Name}' with ID {Id} (Type: {Type})",
                categoryName, newCategoryId, categoryType);

            return newCategoryId;
        }
        catch (Exception ex)
        {
            // Returning null leaves the transaction uncategorized instead of aborting the session.
            // A parent created before the failure is not removed.
            _logger.LogWarning(ex, "Failed to create category '{Name}'", categoryName);
            // Don't throw - let the transaction remain uncategorized
            return null;
        }
    }

    /// <summary>
    /// Returns the closest existing categories for a suggested name.
    /// Ranks categories by how many words of the suggested name overlap with words of their full paths.
    /// </summary>
    private List<CategorySummaryDto> FindClosestCategories(string suggestedName, int maxResults = 5)
    {
        if (string.IsNullOrWhiteSpace(suggestedName) || _allCategories.Count == 0)
            return new List<CategorySummaryDto>();

        // Words of two letters or fewer are dropped, so "IT & Tech" searches only for "tech".
        var searchTerms = suggestedName.ToLowerInvariant()
            .Split(new[] { ' ', ':', '/', '&', '-', '_' }, StringSplitOptions.RemoveEmptyEntries)
            .Where(t => t.Length > 2)
            .ToHashSet();

        if (searchTerms.Count == 0)
            return new List<CategorySummaryDto>();

        return _allCategories
            .Select(c =>
            {
                var catWords = c.FullPath.ToLowerInvariant()
                    .Split(new[] { ' ', ':', '/', '&', '-', '_' }, StringSplitOptions.RemoveEmptyEntries)
                    .Where(t => t.Length > 2)
                    .ToHashSet();

                // Substring matching works in both directions, so "grocery" and "groceries" do not
                // match each other, while "food" matches "seafood". Each search word counts at
                // most once per category. For example, "Home Insurance" against "Insurance:Home"
                // overlaps 2.
                int overlap = searchTerms.Count(st => catWords.Any(cw => cw.Contains(st) || st.Contains(cw)));
                return (Category: c, Overlap: overlap);
            })
            .Where(x => x.Overlap > 0)
            .OrderByDescending(x => x.Overlap)
            .ThenBy(x => x.Category.FullPath.Length) // Prefer shorter/less nested categories
            .Take(maxResults)
            .Select(x => x.Category)
            .ToList();
    }

    /// <summary>
    /// Determines whether a category should be Income or Expense based on its name.
    /// Names with income-related words are income; all others are expenses.
    /// </summary>
    private static CategoryType DetermineCategoryType(string categoryName, decimal transactionAmount)
    {
        var nameLower = categoryName.ToLowerInvariant();

        // Only the name decides the type; transactionAmount is not read. Any name with none of
        // these words becomes Expense.
        if (nameLower.Contains("income") || nameLower.Contains("salary") ||
            nameLower.Contains("revenue") || nameLower.Contains("interest earned") ||
            nameLower.Contains("dividend") || nameLower.Contains("refund") ||
            nameLower.Contains("earnings") || nameLower.Contains("commission") ||
            nameLower.Contains("bonus"))
        {
            return CategoryType.Income;
        }

        return CategoryType.Expense;
    }

    /// <summary>
    /// Applies auto-matched categories to transactions.
    /// </summary>
    private async Task ApplyAutoMatchedAsync(IReadOnlyList<AutoAppliedItem> autoApplied, CancellationToken ct)
    {
        try
        {
            var result = await _batchCoordinator.ApplyAutoMatchedAsync(autoApplied, ct);
            _logger.LogInformation("Applied {Count} auto-matched categories", result.CategorizedCount);
        }
        catch (Exception ex)
        {
            // Errors are logged and swallowed so the rest of the apply flow continues.
            _logger.LogError(ex, "Error applying auto-matched categories");
        }
    }

    /// <summary>
    /// Applies user decisions using the coordinator.
    /// </summary>
    private async Task ApplyUserDecisionsAsync()
    {
        _logger.LogInformation("[ApplyUserDecisions] Called with {Count} decisions in _userDecisions", _userDecisions.Count);
        if (_userDecisions.Count == 0)
        {
            return;
        }

        var withCategory = _userDecisions.Count(d => d.SelectedCategoryId.HasValue);
        var withUseAI = _userDecisions.Count(d => d.UseAI);
        var withSkip = _userDecisions.Count(d => d.Skip);
        _logger.LogInformation("[ApplyUserDecisions] Decision breakdown: {WithCategory} with category, {UseAI} UseAI, {Skip} Skip",
            withCategory, withUseAI, withSkip);

        try
        {
            var result = await _batchCoordinator.ApplyDecisionsAsync(_userDecisions);

            PatternsSavedCount = result.PatternsSaved;

            foreach (var error in result.Errors)
            {
                // Errors are appended, not replaced, so errors from earlier accounts stay listed.
                ApplyErrors.Add(error);
            }
            HasApplyErrors = ApplyErrors.Count > 0;

            _logger.LogInformation("Applied {Count} user decisions, saved {Patterns} patterns, {Errors} errors",
                result.CategorizedCount, result.PatternsSaved, result.Errors.Count);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error applying user decisions");
            HasApplyErrors = true;
        }
    }

    /// <summary>
    /// Processes AI requests using the coordinator.
    /// </summary>
    private async Task ProcessAIRequestsAsync()
    {
        if (_aiRequests.Count == 0)
        {
            // With no AI requests the assistant moves on to the next queued account, or finishes
            // when none remain.
            if (_accountQueue.Count > 0)
            {
                await LoadNextAccountAsync();
                await ProcessCurrentAccountAsync();
            }
            else
            {
                CurrentPhase = AssistantPhase.Summary;
            }
            return;
        }

        AiTotalCount = _aiRequests.Count;
        AiProcessedCount = 0;
        IsProcessing = true;
        CanStop = true;

        StartCategorizationTimer(_aiRequests.Count);

        try
        {
            var transactionsToProcess = _pendingTransactions
                .Where(t => _aiRequests.Contains(t.Id))
                .ToList();

            var progress = new DispatcherProgress<AIBatchProgress>(p =>
            {
                CurrentPayee = p.CurrentPayee;
                AiProcessedCount = p.Current;
            });

            var result = await _batchCoordinator.ProcessAIRequestsAsync(
                transactionsToProcess,
                _cts?.Token ?? default,
                progress);

            // Only successfully categorized items move from the requested count to the decided
            // count; failures stay counted as requested.
            AiRequestedCount -= result.CategorizedCount;
            UserDecisionCount += result.CategorizedCount;
        }
        catch (OperationCanceledException)
        {
            _logger.LogInformation("AI processing was cancelled");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error during AI processing");
        }
        finally
        {
            IsProcessing = false;
            CanStop = false;
            StopCategorizationTimer();

            // This runs in finally, so after cancellation or an error the assistant still moves on
            // to the next account or finishes.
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

    /// <summary>Whether the split preview should be shown (a match is selected).</summary>
    public bool ShowSplitPreview => SelectedAmazonMatch is not null;

    /// <summary>Whether there are Amazon match candidates.</summary>
    public bool HasAmazonMatches => AmazonMatchCandidates.Count > 0;

    /// <summary>Sign multiplier for the current transaction (debits are expenses, credits are income).</summary>
    private decimal SplitSignForCurrentTransaction
    {
        get
        {
            var t = CurrentTransaction;
            // Zero and negative amounts both give -1, so only strictly positive amounts are
            // treated as income.
            return t is { Amount: > 0 } ? 1m : -1m;
        }
    }

    /// <summary>Whether to show standard category UI (when not showing Amazon match UI - includes batch mode with defaults).</summary>
    public bool ShowStandardCategorization => !ShowAmazonMatchUI && !IsRunningAIForRemaining;

    /// <summary>Gets the category options for the ComboBox (flat list with full paths).</summary>
    public IEnumerable<CategoryOption> CategoryOptions =>
        _allCategories.OrderBy(c => c.FullPath)
                      .Select(c => new CategoryOption(c.Id, c.FullPath ?? c.Name));

    /// <summary>Whether any Amazon matches were created in this session.</summary>
    public bool HasAmazonStats => AmazonMatchesCreated > 0;

    /// <summary>Whether any Amazon orders were matched automatically.</summary>
    public bool HasAmazonAutoMatches => AmazonAutoMatchedCount > 0;

    /// <summary>Whether there are Amazon orders with no matching bank transaction (may need more data).</summary>
    public bool HasAmazonUnmatched => AmazonUnmatchedCount > 0;

    public event EventHandler? OpenAmazonImportRequested;

    private static bool CheckIsAmazonTransaction(TransactionDto transaction)
    {
        if (transaction is null)
        {
            return false;
        }

        // The original payee name is preferred over the display name, so renaming a payee does not
        // hide that the transaction comes from Amazon.
        return _amazonSpec.IsSatisfiedBy(transaction.PayeeOriginalName ?? transaction.PayeeDisplayName, transaction.Memo);
    }

    private static bool CheckIsAmazonTransaction(PendingTransactionDto transaction)
    {
        if (transaction is null)
        {
            return false;
        }

        return _amazonSpec.IsSatisfiedBy(transaction.PayeeName ?? transaction.DisplayName, transaction.MerchantName);
    }
}
