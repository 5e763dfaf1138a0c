using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Text.RegularExpressions;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using RenlaRa.Application.Amazon.Commands;
using RenlaRa.Application.Amazon.Queries;
using RenlaRa.Application.AI;
using RenlaRa.Application.Banking;
using RenlaRa.Application.Banking.Commands;
using RenlaRa.Application.Banking.DTOs;
using RenlaRa.Application.Banking.Queries;
using RenlaRa.Desktop.Services.Localization;
using static RenlaRa.Desktop.Services.Localization.TransactionLocalizer;

namespace RenlaRa.Desktop.ViewModels.Banking;

public partial class CategorizationAssistantViewModel : ViewModelBase
{
    [ObservableProperty]
    private int _amazonSplitsGenerated;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasAmazonAutoMatches))]
    private int _amazonAutoMatchedCount;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasAmazonUnmatched))]
    private int _amazonUnmatchedCount;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowAmazonStaleWarning))]
    private string? _amazonStaleWarningMessage;

    /// <summary>True when at least one auto-matched transaction failed to apply.</summary>
    [ObservableProperty]
    private bool _hasApplyErrors;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsSplitTypePersonal))]
    private bool _isSplitTypeBusiness;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsTransactionTypePersonal))]
    private bool _isTransactionTypeBusiness;

    // Split categorization mode properties
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowSplitCategorizationUI))]
    [NotifyPropertyChangedFor(nameof(CanGoBackInSplits))]
    private bool _isCategoringSplits;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CurrentSplitItem))]
    [NotifyPropertyChangedFor(nameof(CurrentSplitNumber))]
    [NotifyPropertyChangedFor(nameof(TotalSplitCount))]
    [NotifyPropertyChangedFor(nameof(CanGoBackInSplits))]
    [NotifyPropertyChangedFor(nameof(IsLastSplit))]
    private int _currentSplitIndex;

    [ObservableProperty]
    private Guid? _selectedSplitCategoryId;

    [ObservableProperty]
    private bool _canGoBack;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasPendingTransfers))]
    [NotifyPropertyChangedFor(nameof(PendingTransferCount))]
    private ObservableCollection<TransferLinkViewModel> _pendingTransfers = new();

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasConfirmedTransfers))]
    private int _confirmedTransferCount;

    [ObservableProperty]
    private int _rejectedTransferCount;

    [ObservableProperty]
    private TransferLinkViewModel? _selectedTransfer;

    [ObservableProperty]
    private bool _isDetectingTransfers;

    [ObservableProperty]
    private string _transferDetectionMessage = string.Empty;

    /// <summary>
    /// This rebuilds the pending list from the full list whenever the filter changes. With the
    /// filter off, only items that need categorization are kept. An empty result disables Start.
    /// </summary>
    partial void OnIncludeAlreadyCategorizedChanged(bool value)
    {
        // Repopulate pending transactions based on new filter
        _pendingTransactions.Clear();

        if (value)
        {
            _pendingTransactions.AddRange(_allPendingTransactions);
        }
        else
        {
            // Only show transactions needing categorization (no category assigned, or Transfer category)
            _pendingTransactions.AddRange(_allPendingTransactions
                .Where(NeedsCategorization));
        }

        TotalTransactions = _pendingTransactions.Count;
        CanStart = TotalTransactions > 0;
    }

    /// <summary>
    /// Changing the usage filter reloads the category list, and CategoryPaths is notified so bound
    /// pickers refresh.
    /// </summary>
    partial void OnCategoryUsageFilterChanged(string value)
    {
        LoadCategoryItemsAsync();
        OnPropertyChanged(nameof(CategoryPaths));
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task LetAIDecideAsync()
    {
        // 1. Re-categorize: use AI on ALL pending transactions
        ErrorMessage = null;
        Stop();

        // Force IncludeAlreadyCategorized = true so all pending txns are categorized,
        // regardless of what the user had set the toggle to.
        var previous = IncludeAlreadyCategorized;
        IncludeAlreadyCategorized = true;
        _pendingTransactions.Clear();
        _pendingTransactions.AddRange(_allPendingTransactions);
        TotalTransactions = _pendingTransactions.Count;
        // Setting IncludeAlreadyCategorized to true raises its change handler only when the value
        // actually changes, so the list is also refilled above. This flag tells StartAsync to run
        // over every item even when the toggle was already on. The finally block restores both the
        // flag and the toggle, even if StartAsync throws.
        _isRecategorizing = true; // force full re-run even if IncludeAlreadyCategorized was already true
        try { await StartAsync(); }
        finally { _isRecategorizing = false; IncludeAlreadyCategorized = previous; }

        if (IsCanceled) return;

        // 2. Re-resolve Amazon, then auto-split matches.
        await AutoCreateSplitsAsync();

        if (IsCanceled) return;

        // 3. Auto-accept confident Amazon matches (>= 90%), skip ambiguous ones
        //    Proper order: Select transaction → Accept match → Auto categorize splits
        //    Process matches individually with delay to avoid DB connection pool exhaustion
        for (int i = AmazonMatches.Count - 1; i >= 0; i--)
        {
            if (IsCanceled) return;

            // The loop runs from the last index down to 0 because accepting a match can remove
            // entries from AmazonMatches. Walking backward keeps the remaining lower indices
            // valid; a forward loop would skip the entry that shifts into a removed slot.
            var match = AmazonMatches[i];
            // Only matches at 90% confidence or higher with no duplicate collision are
            // auto-accepted. Lower scores and collisions stay in the list for the user to pick.
            if (match.ConfidencePercent < 90 || match.IsDuplicateCollision)
                continue;

            // The transaction is captured before the selection changes, so the accept and
            // categorize steps below act on the transaction this match belongs to.
            var txn = match.TransactionViewModel;

            // Step 1: Select the transaction (triggers AmazonMatchingViewModel.SelectedTransaction)
            SelectedAmazonMatch = match;

            // Give a tick for the prefetch to start populating SelectedTransaction.AmazonMatches
            await Task.Delay(50);

            // Find the SAME match in the transaction's AmazonMatches (the collection
            // that AcceptAmazonMatchAsync's CommittedMatchViewModel.RemoveAsync removes from).
            var finalMatch = txn.AmazonMatches.FirstOrDefault(m => m.OrderId == match.OrderId && m.ShipmentId == match.ShipmentId)
                ?? match; // fallback to preview match if prefetch found nothing

            // Step 2: Accept the match (removes matched + updates collections + saves)
            // AcceptAmazonMatchAsync has its own busy guard (_isAcceptingMatch).
            if (finalMatch.AcceptMatchCommand.CanExecute(null))
                await finalMatch.AcceptMatchCommand.ExecuteAsync(null);

            // Step 3: Auto-categorize the newly generated splits via AI
            if (txn.HasSplits && txn.AutoCategorizeSplitCommand.CanExecute(null))
            {
                await txn.AutoCategorizeSplitCommand.ExecuteAsync(null);
            }
        }

        if (IsCanceled) return;

        // 4. Show completion overlay
        AllTransactionsCategorized = true;
    }

    [RelayCommand]
    private async Task UseAIForRemainingAsync()
    {
        IsSuggestingCategory = true;

        try
        {
            string apiKey;
            try
            {
                // A missing key is thrown here so it reaches the same message path as a provider
                // error. The method then stops without calling the AI.
                apiKey = CredentialProvider.Current?.GetApiKey()
                    ?? throw new InvalidOperationException("No AI API key is configured.");
            }
            catch (Exception ex)
            {
                ErrorMessage = Loc.GetFormat("ErrorMissingApiKeyConfigureInPreferences", "assistant", ex.Message);
                return;
            }

            var catGroups = CategoryGroups
                .Select(g => new CategoryGroupInfo
                {
                    Id = g.CategoryId,
                    Name = g.Name,
                    Type = g.Type,
                    Children = g.Children
                        .Select(c => new CategoryGroupInfo
                        {
                            Id = c.CategoryId,
                            Name = c.Name
                        })
                        .ToList()
                })
                .ToList();

            int count = 0;

            // The filter is copied into a list before the loop, because the loop sets CategoryName
            // on the items and the filter depends on that property.
            foreach (var item in _pendingTransactions.Where(p => string.IsNullOrWhiteSpace(p.CategoryName)).ToList())
            {
                string context = GetEffectiveContext(item);

                var result = await _mediator.Send(new SuggestCategorizationAndAccountCommand(
                    item.TransactionId, item.Description, Math.Abs(item.Amount), item.Date, context, apiKey,
                    item.TransactionType ?? "Debit",
                    catGroups));

                if (result?.Category != null)
                {
                    // Only suggestions that meet the threshold are written to the item. Lower ones
                    // are shown as a hint only.
                    if (result.Category.ConfidenceScore >= MinConfidenceThreshold / 100)
                    {
                        item.CategoryName = result.Category.CategoryName;
                        item.CategoryId = result.Category.CategoryId;
                        item.AccountId = result.Category.AccountId;
                        item.AccountName = result.Category.AccountName;
                        item.AISuggestion = $"{result.Category.CategoryName} ({result.Category.ConfidenceScore:P0})";
                        item.AccountSuggestion = result.Category.AccountName != null
                            ? $"{result.Category.AccountName}"
                            : null;

                        // Set AI metadata for dropdown hints
                        item.AiConfidence = result.Category.ConfidenceScore;
                        item.IsAmbiguous = result.Category.IsAmbiguous;
                        item.AmbiguityReason = result.Category.AmbiguityReason;
                        item.AlternativeCategories = result.Category.AlternativeCategories;

                        // Store suggested split expense account in memory
                        if (result.Category.SplitExpenseAccountId.HasValue &&
                            !string.IsNullOrWhiteSpace(result.Category.SplitExpenseAccountName))
                        {
                            // The suggested split account is kept per transaction id. A later
                            // suggestion for the same transaction replaces the earlier one.
                            _suggestedSplitAccountIds[item.TransactionId] = result.Category.SplitExpenseAccountId.Value;
                            _suggestedSplitAccountNames[item.TransactionId] = result.Category.SplitExpenseAccountName!;
                        }

                        count++;
                    }
                    else
                    {
                        item.AISuggestion = $"Low confidence: {result.Category.CategoryName ?? "N/A"} ({result.Category.ConfidenceScore:P0})";
                        // Without an accepted category, any earlier split decision for an
                        // ambiguous result no longer applies.
                        item.AmbiguousSplitDecision = null; // Clear ambiguity when confidence doesn't meet threshold
                    }
                }
                else
                {
                    item.AISuggestion = "No category suggested";
                    item.AmbiguousSplitDecision = null; // Clear ambiguity when no category found
                }
            }

            LoadCategoryItemsAsync();

            StatusMessage = $"✨ AI assigned {count} remaining transactions (min {MinConfidenceThreshold}%)";
        }
        finally
        {
            IsSuggestingCategory = false;
        }
    }

    [RelayCommand]
    private void Close()
    {
        IsVisible = false;
    }

    // ── Step 1 commands ───────────────────────────────────────────────────────

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task SelectAmazonMatchAsync(AmazonMatchCandidateViewModel? match)
    {
        if (match == null)
        {
            SelectedAmazonMatch = null;
            return;
        }

        SelectedAmazonMatch = match;
    }

    [RelayCommand]
    private async Task AcceptAmazonMatchAsync()
    {
        var match = AmazonMatches.FirstOrDefault(m => m.IsSelected);
        // This returns while a refresh or another accept is running, so a double click cannot post
        // the same match twice.
        if (match == null || IsRefreshingAmazon || _isAcceptingMatch)
        {
            return;
        }

        // Verify that the transaction and its match are synchronized.
        // If SelectedAmazonMatch was invalidated during the transaction switch,
        // we need to find it in the freshly populated AmazonMatches collection.
        var liveMatch = SelectedAmazonMatch ?? match;
        // The checked item and SelectedAmazonMatch can drift apart when a prefetch finishes after
        // the selection was made. When they point to different orders, the newer
        // SelectedAmazonMatch wins if one exists. Otherwise nothing is accepted.
        if (liveMatch != null && match != null)
        {
            // Check if they're different (stale selection due to timing issue)
            if (liveMatch.OrderId != match.OrderId || liveMatch.ShipmentId != match.ShipmentId)
            {
                // The transaction was switched but our match reference is stale.
                // This happens because the prefetch completed AFTER SelectedAmazonMatch was captured.
                // Re-sync: use the most recent selection if it's valid, otherwise abort.
                if (SelectedAmazonMatch != null && SelectedAmazonMatch != liveMatch)
                {
                    // Use the updated selection instead
                    match = SelectedAmazonMatch;
                }
                else
                {
                    // Selection is still stale; abort to prevent accepting the wrong match
                    System.Diagnostics.Debug.WriteLine($"[AcceptAmazonMatch] STALE: UI selected {match.OrderId}/{match.ShipmentId}, but no valid alternative found");
                    return;
                }
            }
        }

        // Both busy flags are set before the first await, so reentrant calls and
        // AutoCategorizeSplitAsync see the accept as in progress.
        _isAcceptingMatch = true;
        IsRefreshingAmazon = true;
        StatusMessage = "Accepting Amazon match and generating splits...";

        // The match key is the UTF-8 text "OrderId|ShipmentId" encoded as Base64. For example,
        // "A|1" becomes "QXwx". The handler receives this key, not the two ids separately.
        var base64 = Convert.ToBase64String(
            System.Text.Encoding.UTF8.GetBytes($"{match.OrderId}|{match.ShipmentId}"));

        try
        {
            var acceptResult = await _mediator.Send(new AcceptAmazonMatchCommand(
                TransactionId: TransactionId,
                MatchKey: base64));

            // The match is removed from the local list before the committed match updates the
            // transaction, so the re-selection below never picks the match just accepted.
            AmazonMatches.Remove(match);

            // Delegate to the committed match pattern that handles both DB and UI collections
            var committedMatch = new AmazonMatchedTransactionViewModel
            {
                OrderId = match.OrderId,
                ShipmentId = match.ShipmentId,
                WinningItemsTotal = match.WinningItemsTotal,
                MatchKind = match.MatchKind,
                ItemCategory = match.ItemCategory,
            };
            var vm = TransactionViewModel ?? _transactions.FirstOrDefault(t => t.Id == TransactionId);
            if (vm != null)
            {
                await committedMatch.RemoveAsync(vm);
            }

            // Refresh select
            SelectedAmazonMatch = AmazonMatches.Count > 0 ? AmazonMatches[0] : null;
            HasAmazonMatches = AmazonMatches.Count > 0;
            HasNoMatches = !HasAmazonMatches && _amazonPageLoaded && TransactionId != Guid.Empty;

            if (vm != null)
            {
                // Control goes back to the AI flow for Personal transactions, and for refunds
                // where the matched amount covers only part of the transaction. For example, a
                // 40.00 refund with 25.00 matched still has 15.00 left to categorize.
                var returnToAi = vm.TransactionType == "Personal"
                              || (IsRefundTransaction(vm)
                                  && vm.MatchedAmount.HasValue
                                  && vm.MatchedAmount.Value < vm.Amount);

                if (returnToAi)
                {
                    vm.NotifyAmazonMatchAccepted();
                    StatusMessage = "Amazon match committed. Starting AI categorization...";

                    if (NextCommand.CanExecute(null))
                        NextCommand.Execute(null);
                }
                else
            {
                // Reset ObservableProperty fields so Next relies on actual work remaining
                AmazonStaleWarningMessage = null;
                // These counters are cleared so Next is decided by the matches still listed, not
                // by totals left over from an earlier auto-create run.
                AmazonAutoMatchedCount = 0;
                AmazonUnmatchedCount = 0;
                AmazonSplitsGenerated = 0;

                var remaining = AmazonMatches.Count > 0 ? AmazonMatches.Count : 0;
                if (remaining > 0)
                {
                    StatusMessage = $"Applied match ({acceptResult.SplitsGenerated} split(s) generated). {remaining} other match(es) remaining.";
                }
                else if (acceptResult.StaleWarning is not null)
                {
                    var notApp = acceptResult.NotApplicableCount > 0
                        ? $" · {acceptResult.NotApplicableCount} not applicable."
                        : ".";
                    StatusMessage = $"Applied match ({acceptResult.SplitsGenerated} split(s) generated){notApp}";
                    // A stale warning with no matches remaining means the imported order history
                    // does not reach this transaction's date.
                    HasMatchableAmazonOrders = false; // order history ran out here
                }
                else
                {
                    StatusMessage = $"Applied match. Generated {acceptResult.SplitsGenerated} split(s).";
                }
                }
            }
            else
            {
                StatusMessage = $"Applied match. Generated {acceptResult.SplitsGenerated} split(s).";
            }
        }
        catch (Exception ex)
        {
            StatusMessage = $"Error applying match: {ex.Message}";
        }
        finally
        {
            _isAcceptingMatch = false;
            IsRefreshingAmazon = false;
        }
    }

    [RelayCommand]
    private async Task SuggestCategoryForSplitItemAsync(SplitPreviewItemViewModel item)
    {
        // Items that already have a category are left alone, so the AI never overwrites a user's
        // choice.
        if (item.Category != null) return;

        try
        {
            // Flow 2: Call AI with the item's description.
            // IMPORTANT: Do NOT pass item.HistoryContext to the AI! That contains historical
            // expense data meant for the ApplyRulesOnly path. Passing it would cause the AI
            // to pick a fallback category (e.g., "Other deductions") instead of suggesting
            // new categories. We pass a clean context so the AI generates genuinely new suggestions.
            var result = await _mediator.Send(new SuggestCategorizationCommand(
                TransactionId: Guid.Empty, // Temporary — DB needs real IDs for Account lookups, but we just use the returned category
                Description: item.Merchant ?? item.Description,
                Amount: Math.Abs(item.ShippedAmount),
                Date: DateTime.Now,
                Context: null,  // Clean context — no history for AI-generated suggestions
                ApiKey: CredentialProvider.Current?.GetApiKey() ?? string.Empty,
                TransactionType: "Debit"));

            // Accept ANY confidence score above 0 — AI guesses like 30% for "IOPS" vs "SQL"
            // are still useful suggestions that the user can accept or adjust.
            if (result is not null && result.SuggestedCategory != Guid.Empty && result.ConfidenceScore > 0)
            {
                item.AiSuggestion = $"AI: {result.CategoryName} ({result.ConfidenceScore:P0})";
                item.AiConfidence = result.ConfidenceScore;
                item.CategoryId = result.SuggestedCategory;
                item.CategoryName = result.CategoryName;
            }
            else
            {
                item.AiSuggestion = "AI could not determine category";
            }
        }
        catch
        {
            item.AiSuggestion = "AI suggestion failed";
        }
    }

    [RelayCommand]
    private async Task AutoCategorizeSplitAsync()
    {
        if (TransactionViewModel == null || IsRefreshingAmazon) return;

        IsRefreshingAmazon = true;
        AccountOptions.Clear();

        try
        {
            var allCategories = await _mediator.Send(new GetAllCategoriesQuery());
            var dtoItems = TransactionViewModel.SplitPreviewItems.Select(si => new SplitCategorizationItemDto
            {
                Id = si.Id,
                OrderId = si.OrderId,
                ShipmentId = si.ShipmentId,
                LineIndex = si.LineIndex,
                Merchant = si.Merchant,
                ItemCategory = si.ItemCategory,
                Description = si.Description,
                ShippedAmount = si.ShippedAmount
            }).ToList();

            var request = new AutoCategorizeSplitsCommand(
                TransactionViewModel.Id,
                dtoItems,
                allCategories);

            var results = await _mediator.Send(request);
            // ToDictionary throws if two results share an Id. The catch below then reports it and
            // applies no suggestions.
            var resultMap = results.ToDictionary(r => r.Id);

            foreach (var si in TransactionViewModel.SplitPreviewItems)
            {
                // Items the user has already categorized are skipped, even when the AI returned a
                // result for them.
                if (si.Category != null) continue;
                if (resultMap.TryGetValue(si.Id, out var res) && res.WinningCategoryId.HasValue && res.WinningCategoryId.Value != Guid.Empty)
                {
                    si.AiSuggestion = $"AI: {res.WinningCategoryName} ({res.WinningScore:P0})";
                    si.AiConfidence = res.WinningScore;
                    si.CategoryId = res.WinningCategoryId;
                    si.CategoryName = res.WinningCategoryName;
                }
            }

            // The grouped splits are replaced with the updated flat list so the new categories
            // carry through to the saved splits.
            TransactionViewModel.AmazonGeneratedSplits = TransactionViewModel.SplitPreviewItems.ToList();
        }
        catch (Exception ex)
        {
            StatusMessage = $"Auto-categorize failed: {ex.Message}";
        }
        finally
        {
            IsRefreshingAmazon = false;
        }
    }

    [RelayCommand]
    private async Task AcceptSplitCategoryAsync()
    {
        // Validate that we have a valid category selection
        if (CurrentSplitItem?.Category == null && AccountOptions.Count == 0)
        {
            StatusMessage = "Please select a category for this split";
            return;
        }

        IsRefreshingAmazon = true;

        // The index is captured before it is advanced, so an error message names the split that
        // was being applied. The "#" in that message is one-based: index 0 is shown as #1.
        var itemAt = CurrentSplitIndex;
        try
        {
            if (IsSavingSplitsAsRules)
            {
                await SaveSplitsAsRulesSkippingAiAsync();
                // Signal that Save to Rules (AI path) is no longer available — user completed categorization
                IsTransactionTypeBusiness = false;
            }

            // Once a split has been accepted, going back to it is not allowed.
            CanGoBack = false;

            if (!IsLastSplit)
            {
                // Go to next split
                CurrentSplitIndex++;
            }
            else
            {
                // All splits categorized - exit split mode and move forward
                IsCategoringSplits = false;
                // After the last split, split mode is turned off before Next runs, so Next moves
                // on to the next transaction instead of the next split.
                Next(); // can apply any remaining actions
            }

            // Clear selected category for next split
            SelectedSplitCategoryId = null;
        }
        catch (Exception ex)
        {
            var si = TransactionViewModel?.SplitPreviewItems.ElementAtOrDefault(itemAt);
            var desc = si is null ? "?" :
                !string.IsNullOrEmpty(si.ItemCategory) ? si.ItemCategory :
                !string.IsNullOrEmpty(si.Description) ? si.Description :
                !string.IsNullOrEmpty(si.Merchant) ? si.Merchant : "?";
            ErrorMessage = $"Error applying split #{itemAt + 1} ({desc} {si?.ShippedAmount:C}): {ex.Message}";
        }
        finally
        {
            IsRefreshingAmazon = false;
        }
    }

    [RelayCommand]
    private void GoBackInSplits()
    {
        if (CanGoBackInSplits)
        {
            CurrentSplitIndex--;
            SelectedSplitCategoryId = null;
        }
    }

    [RelayCommand]
    private void GoBack()
    {
        // Each step goes back one step. Any other step value falls back to step 1.
        switch (CurrentStep)
        {
            case 2:
                GoBackStep1();
                break;
            case 3:
                GoBackStep2();
                break;
            case 4:
                GoBackStep3();
                break;
            default:
                GoBackStep1();
                break;
        }
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task CategorizeAmazonSplitsAsync()
    {
        if (TransactionViewModel == null || IsRefreshingAmazon) return;

        IsRefreshingAmazon = true;

        try
        {
            var items = await _mediator.Send(new GetSplitPreviewItemsQuery(TransactionViewModel.Id));

            // Merge new items into existing splits with same order context,
            // and track stale/missing items from Amazon order feed
            var staleItems = new List<SplitPreviewItemViewModel>();

            if (TransactionViewModel.AmazonGeneratedSplits.Count > 0)
            {
                // Group new items by their Amazon order context (OrderId + ShipmentId)
                foreach (var g in items.GroupBy(i => (i.OrderId, i.ShipmentId)))
                {
                    // Grouped splits are looked up by the stable id for line 0 of the same order
                    // and shipment. Groups without such a split are skipped.
                    var compositeKey = StableSplitItemId(g.Key.OrderId, g.Key.ShipmentId, 0);
                    var targetSplit = TransactionViewModel.AmazonGeneratedSplits.FirstOrDefault(
                        s => s.Id == compositeKey);

                    if (targetSplit == null) continue;

                    var sortedNew = g.OrderBy(i => i.LineIndex).ToList();
                    var consumedLocalIndices = new HashSet<int>();

                    foreach (var newItem in sortedNew)
                    {
                        // Skip items already categorized (re-run should preserve prior work)
                        if (newItem.CategoryId is not null)
                            continue;

                        // Primary: match by LineIndex
                        int matchIndex = targetSplit.SplitPreviewItems.FindIndex(
                            s => s.LineIndex == newItem.LineIndex);

                        // Fallback: match by Description + ASIN
                        if (matchIndex == -1)
                        {
                            matchIndex = targetSplit.SplitPreviewItems.FindIndex(
                                s => !consumedLocalIndices.Contains(s.LineIndex)
                                  && string.Equals(s.Description, newItem.Description, StringComparison.Ordinal)
                                  && string.Equals(s.ASIN, newItem.ASIN, StringComparison.Ordinal));
                        }

                        // FindIndex returns -1 when nothing matches, so this range check also
                        // sends unmatched items to the add branch.
                        if (matchIndex >= 0 && matchIndex < targetSplit.SplitPreviewItems.Count)
                        {
                            // Preserve local AI state if already suggested, else overlay fresh DB data
                            var existing = targetSplit.SplitPreviewItems[matchIndex];
                            // The element is replaced rather than edited in place, so the
                            // collection raises a change notification. Local text, ASIN, price,
                            // category and AI fields win over fresh data. Id and ShippedAmount
                            // always come from the new fetch.
                            targetSplit.SplitPreviewItems[matchIndex] = new SplitPreviewItemViewModel
                            {
                                Id = newItem.Id,
                                TransactionId = newItem.TransactionId,
                                OrderId = newItem.OrderId,
                                ShipmentId = newItem.ShipmentId,
                                LineIndex = existing.LineIndex,
                                Merchant = string.IsNullOrEmpty(existing.Merchant) ? newItem.Merchant : existing.Merchant,
                                ItemCategory = string.IsNullOrEmpty(existing.ItemCategory) ? newItem.ItemCategory : existing.ItemCategory,
                                Description = string.IsNullOrEmpty(existing.Description) ? newItem.Description : existing.Description,
                                ShippedAmount = newItem.ShippedAmount,
                                ASIN = existing.ASIN ?? newItem.ASIN,
                                UnitPrice = existing.UnitPrice ?? newItem.UnitPrice,
                                CategoryId = existing.CategoryId ?? newItem.CategoryId,
                                CategoryName = existing.CategoryName ?? newItem.CategoryName,
                                AiSuggestion = existing.AiSuggestion,
                                AiConfidence = existing.AiConfidence,
                                HistoryContext = string.IsNullOrEmpty(existing.HistoryContext) ? newItem.HistoryContext : existing.HistoryContext,
                            };
                            consumedLocalIndices.Add(matchIndex);
                        }
                        else
                        {
                            // New item not represented locally → add as-is
                            targetSplit.SplitPreviewItems.Add(new SplitPreviewItemViewModel
                            {
                                Id = newItem.Id,
                                TransactionId = newItem.TransactionId,
                                OrderId = newItem.OrderId,
                                ShipmentId = newItem.ShipmentId,
                                LineIndex = newItem.LineIndex,
                                Merchant = newItem.Merchant,
                                ItemCategory = newItem.ItemCategory,
                                Description = newItem.Description,
                                ShippedAmount = newItem.ShippedAmount,
                                ASIN = newItem.ASIN,
                                UnitPrice = newItem.UnitPrice,
                                CategoryId = newItem.CategoryId,
                                CategoryName = newItem.CategoryName,
                                AiSuggestion = newItem.AiSuggestion,
                                AiConfidence = newItem.AiConfidence,
                                HistoryContext = newItem.HistoryContext,
                            });
                        }
                    }

                    // Detect stale local items missing from the new fetch
                    foreach (var (local, idx) in targetSplit.SplitPreviewItems.Select((l, i) => (l, i)))
                    {
                        // Only entries without an Id that the new fetch did not return are counted
                        // as stale. Entries that were matched or updated above are never counted.
                        if (consumedLocalIndices.Contains(idx)) continue;
                        // Only flag as stale if it has no new-style ID (wasn't in the latest fetch)
                        if (!items.Any(n => n.Id == local.Id) && string.IsNullOrEmpty(local.Id))
                        {
                            staleItems.Add(local);
                        }
                    }
                }
            }
            else
            {
                // No existing splits -- set directly (backward compatible)
                TransactionViewModel.AmazonGeneratedSplits = items.ToList();
            }

            TransactionViewModel.IsShowingAmazonMatching = false;
            TransactionViewModel.IsShowingSplitPreview = false;
            IsAmazonReminderVisible = false;
            IsSplitPreviewNeedingHistory = false;
            // The transaction is marked processed so it is not offered for Amazon matching again
            // in this session.
            _processedTransactionIds.Add(TransactionViewModel.Id);

            // Seed flat SplitPreviewItems from grouped AmazonGeneratedSplits so the
            // prototype's per-item navigation and AI override logic work correctly.
            TransactionViewModel.SeedSplitPreviewFromGroupedSplits();

            // Auto-apply category rules to seeded splits and check fingerprint rules
            await ApplyCategoryRulesToSplitsAsync();
            // Category rules are applied before fingerprint rules, so the fingerprint rules see
            // the seeded categories.
            await CheckAndApplyFingerprintRulesAsync();

            ApplySplitSidebarMode();
            HasCommittedSplits = TransactionViewModel.AmazonGeneratedSplits.Count > 0;
            SearchAmazonCommand.NotifyCanExecuteChanged();

            // Restore wizard state flags
            if (TransactionSideQualified)
            {
                IsStep1Visible = false;
                IsStep2Visible = true;
            }
            if (TransactionSideQualified && TransactionViewModel.SplitPreviewItems.Count > 0)
            {
                // Split-by-split categorizing starts only when the transaction side is qualified
                // and there is at least one seeded item.
                IsCategoringSplits = true;
            }

            if (staleItems.Count > 0)
            {
                AmazonStaleWarningMessage =
                    $"{staleItems.Count} previously-generated split item(s) are not found from the new order scan. " +
                    $"They may have been manually edited or removed from your Amazon order history.";
            }
            else
            {
                AmazonStaleWarningMessage = null;
            }

            if (staleItems.Count > 0)
                StatusMessage = $"{staleItems.Count} split item(s) may be stale — not found in latest order scan.";
            else
                StatusMessage = $"Loaded {items.Count} expense line actions for AI categorization.";
        }
        catch (Exception ex)
        {
            StatusMessage = $"Error loading split items: {ex.Message}";
        }
        finally
        {
            IsRefreshingAmazon = false;
        }
    }

    [RelayCommand]
    private void SkipAmazonMatching()
    {
        if (TransactionViewModel != null)
        {
            TransactionViewModel.IsShowingAmazonMatching = false;
            IsAmazonReminderVisible = false;
            IsSplitPreviewNeedingHistory = false;
        }
    }

    [RelayCommand]
    private async Task AutoCreateSplitsAsync()
    {
        if (TransactionViewModel == null || IsRefreshingAmazon) return;

        IsRefreshingAmazon = true;
        StatusMessage = "Auto-creating splits from matching Amazon orders...";

        try
        {
            var result = await _mediator.Send(new AutoCreateSplitsCommand());
            AmazonStaleWarningMessage = result.StaleWarning;
            AmazonSplitsGenerated = result.SplitsGenerated;
            AmazonAutoMatchedCount = result.MatchedCount;
            AmazonUnmatchedCount = result.UnmatchedCount;

            // Reload the transaction state, but preserve items the user already
            // categorized in the current session that may not have been persisted yet.
            var preserved = TransactionViewModel.AmazonGeneratedSplits;
            // The reload would replace the grouped splits with what is stored. Splits categorized
            // in this session but not yet saved are put back afterwards, but only when there were
            // any.
            await RefreshTransactionDataAsync();
            if (preserved.Count > 0)
                TransactionViewModel.AmazonGeneratedSplits = preserved;

            // The qualified flag is captured before ApplySplitSidebarMode runs and set again
            // afterwards. A true value is never lost across the sidebar update.
            var sideQualifiedBeforeApply = TransactionSideQualified;

            ApplySplitSidebarMode();
            if (result.StaleWarning is not null)
                HasMatchableAmazonOrders = false; // order history ran out here
            HasCommittedSplits = TransactionViewModel.AmazonGeneratedSplits.Count > 0;
            HasAmazonMatches = AmazonMatches.Count > 0;
            // The second half of this condition always matches the first, so HasNoMatches is
            // simply the opposite of HasAmazonMatches here.
            HasNoMatches = !HasAmazonMatches && AmazonMatches.Count == 0;

            if (sideQualifiedBeforeApply)
                TransactionSideQualified = true;

            SearchAmazonCommand.NotifyCanExecuteChanged();

            var notApp = result.NotApplicableCount > 0
                ? $" · {result.NotApplicableCount} transaction(s) not applicable (plain checkout, no itemized order)."
                : "";

            var hasErrorsNow = result.ApplyErrors.Count > 0;
            if (result.StaleWarning is not null)
            {
                var unmatched = result.UnmatchedCount > 0
                    ? $" · {result.UnmatchedCount} process above."
                    : "";
                StatusMessage = $"Auto-created {result.MatchedCount} match(es) from sync ({result.SplitsGenerated} split actions){notApp}{unmatched}";
            }
            else if (result.UnmatchedCount > 0)
            {
                StatusMessage = $"Auto-created {result.MatchedCount} match(es); {result.UnmatchedCount} need manual selection ({result.SplitsGenerated} split actions)";
            }
            else if (hasErrorsNow)
            {
                StatusMessage = $"⚠ {result.SplitsGenerated} split action(s) created but {result.ApplyErrors.Count} failed — see details below.";
            }
            else
            {
                StatusMessage = $"Auto-created {result.MatchedCount} match(es) ({result.SplitsGenerated} split actions).{notApp}";
            }

            // Signal the UI to refresh pending transactions via event
            AmazonAutoMatchedAvailable?.Invoke(this, EventArgs.Empty);

            // Reflect apply errors on ViewModel state
            HasApplyErrors = hasErrorsNow;
            if (hasErrorsNow)
            {
                ErrorMessage = string.Join("; ", result.ApplyErrors
                    .Select(e => $"{e.Merchant}: {e.Error}"));
            }
            else
            {
                ErrorMessage = null;
            }
        }
        catch (Exception ex)
        {
            var inner = ex.InnerException;
            var detail = inner != null ? $"{ex.Message} -> {inner.Message}" : ex.Message;
            StatusMessage = $"Error auto-creating splits: {detail}";
        }
        finally
        {
            // The busy flag is cleared first, because AutoCategorizeSplitAsync returns at once
            // while it is true. This block also runs after a failure, so any splits that exist
            // still get categorized.
            IsRefreshingAmazon = false;

            // Auto-categorize any uncategorized splits (requires api key)
            if (TransactionViewModel is not null
                && TransactionViewModel.AmazonGeneratedSplits.Count > 0
                && TransactionViewModel.AmazonGeneratedSplits.Any(si => string.IsNullOrWhiteSpace(si.CategoryName)))
            {
                await AutoCategorizeSplitAsync();
            }
        }
    }

    [RelayCommand]
    private async Task OpenAmazonImportAsync()
    {
        StatusMessage = "Opening file picker…";

        try
        {
            // Find a window to attach the picker to
            Avalonia.Controls.Window? parentWindow = null;

            // Preferred: the window this categorization UI is rendered inside
            if (ReviewHost != null)
            {
                // The picker is attached to the window that hosts this view when possible.
                // Otherwise the active window is used, and then the main window.
                parentWindow = Avalonia.Controls.TopLevel.GetTopLevel(ReviewHost) as Avalonia.Controls.Window;
            }

            // Fallback: active window in the application lifetime
            if (parentWindow == null)
            {
                parentWindow =
                    (Avalonia.Application.Current?.ApplicationLifetime
                        as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime)
                    ?.Windows.FirstOrDefault(w => w.IsActive)
                    ?? (Avalonia.Application.Current?.ApplicationLifetime
                        as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime)
                    ?.MainWindow;
            }

            if (parentWindow == null)
            {
                StatusMessage = "Unable to open file picker — no parent window found.";
                return;
            }

            var files = await parentWindow.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
            {
                Title = Loc.Get("AmazonDotNewImportTitle2"),
                AllowMultiple = false,
                FileTypeFilter = new List<FilePickerFileType>
                {
                    new Avalonia.Platform.Storage.FilePickerFileType(Loc.Get("AmazonDotFileTypeDownloadHtmlOrCsv")) { Patterns = new[] { "*.htm", "*.html", "*.csv" } },
                    new Avalonia.Platform.Storage.FilePickerFileType(Loc.Get("AmazonDotAllFiles")) { Patterns = new[] { "*" } }
                }
            });

            var file = files.FirstOrDefault();
            // Cancelling the picker returns an empty list, which is handled like choosing no file.
            if (file is null)
            {
                StatusMessage = "No file selected.";
                return;
            }

            var path = file.TryGetLocalPath();
            // The import reads from a file path, so picks without a local path are rejected.
            if (string.IsNullOrEmpty(path))
            {
                StatusMessage = "選択したファイルはローカルファイルではありません。";
                return;
            }

            StatusMessage = "Importing Amazon orders...";
            var result = await _mediator.Send(new ImportAmazonOrdersCommand(path, true));
            StatusMessage = $"Imported {result.OrdersImported} orders, {result.ItemsImported} items (snapshot {result.VersionDate:yyyy-MM-dd}).";
        }
        catch (Exception ex)
        {
            StatusMessage = $"Import failed: {ex.Message}";
        }
    }

    [RelayCommand]
    private async Task SearchAmazonOrdersAsync()
    {
        // A search is skipped when no transaction is selected, while a refresh is running, and
        // when the transaction is not an Amazon candidate.
        if (TransactionId == Guid.Empty || IsRefreshingAmazon) return;
        if (!TransactionIsAmazonCandidate) return;

        // Validate: reject credit/card payment transactions (they never buy Amazon products)
        var desc = TransactionViewModel?.Description ?? Description;
        if (!string.IsNullOrEmpty(desc))
        {
            var descUpper = desc.ToUpperInvariant();
            // The merchant check compares both sides in upper case, so it ignores letter case.
            // Card payments and credits never start an order search.
            if (CardCreditKeywordRegex.IsMatch(desc) || CardCreditMerchantNames.Any(m =>
                descUpper.Contains(m.ToUpperInvariant())))
            {
                return;
            }
        }

        IsRefreshingAmazon = true;
        CheckedAmazonOrders = true;
        AmazonStaleWarningMessage = null;
        AmazonOrderListLoading = true;
        AmazonOrderListError = null;
        StatusMessage = "Re-searching Amazon order list and refreshing possible alignments...";

        try
        {
            // Snapshot matchRef before ClearQueries() clears it — we need the AmazonOrderId
            // downstream to tell if the original matched order still exists in the filtered set.
            var originalMatchRef = TransactionViewModel?.AmazonMatchReference;

            // Hard-clear: drop every stale match/purchase that could have been persisted
            // by an earlier scan (often using a wider window or older data set) so the
            // page doesn't keep showing the wrong order.
            try { await _mediator.Send(new ClearTransactionAmazonOrdersCommand(TransactionId)); }
            catch (Exception ex)
            {
                // A failed clear does not stop the search. The rescan below still runs, and only a
                // warning is shown.
                System.Diagnostics.Debug.WriteLine($"[SearchAmazon] hard-clear failed: {ex.Message}");
                StatusMessage = $"⚠ Clear DB failed: {ex.Message}";
            }

            // Clear the loaded matches/splits
            TransactionViewModel?.ClearQueries();
            HasCommittedSplits = false;

            // Ensure both sides are considered qualified so split categorization panel shows
            TransactionSideQualified = true;

            // This time the command is limited to this transaction, unlike the command with no
            // arguments used for auto-create.
            var recalculatedSplitResult = await _mediator.Send(new AutoCreateSplitsCommand(TransactionId));

            // Refresh the DB view so the page reflects what's in the database,
            // not just the stale UI collections.
            await ReloadAmazonMatchingStateAsync();

            // If our original match is no longer reachable (e.g., wrong-order collapse), clear
            // the perpetual "A previous match…" banner. Keep it only if the original order is
            // still in the current matches OR we already have split action items.
            if (TransactionViewModel is not null && originalMatchRef is not null)
            {
                var stillMatches = AmazonMatches.Any(m => m.OrderId == originalMatchRef.AmazonOrderId);
                var hasSplits = TransactionViewModel.AmazonGeneratedSplits.Count > 0;
                if (!stillMatches && !hasSplits)
                {
                    // The old match reference is dropped only when its order is no longer listed
                    // and no splits exist.
                    TransactionViewModel.AmazonMatchReference = null;
                }
            }

            // Orders count as matchable when the rescan matched any orders or left any unmatched.
            // For example, 0 matched and 2 unmatched still counts as true.
            HasMatchableAmazonOrders = recalculatedSplitResult.MatchedCount + recalculatedSplitResult.UnmatchedCount > 0;
            HasAmazonMatches = AmazonMatches.Count > 0;
            HasNoMatches = !HasAmazonMatches;

            // Refresh select so user sees a valid default
            SelectedAmazonMatch = AmazonMatches.Count > 0 ? AmazonMatches[0] : null;

            // Parse potential "Search termination: dates vs actual coverage" warning
            AmazonStaleWarningMessage = recalculatedSplitResult.StaleWarning;

            // Final status message summarizing the score
            var qualify = (recalculatedSplitResult.MatchedCount + recalculatedSplitResult.UnmatchedCount) > 0;
            StatusMessage = qualify
                ? $"Re-search complete! {recalculatedSplitResult.MatchedCount} matches found with scores."
                : $"Found {recalculatedSplitResult.UnmatchedCount} unmatched orders for this transaction.";
            HasApplyErrors = false;
        }
        catch (Exception ex)
        {
            StatusMessage = $"Recalculate failed: {ex.Message}";
        }
        finally
        {
            AmazonOrderListLoading = false;
            IsRefreshingAmazon = false;
        }
    }
}
