using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Amazon.Coordinators;
using RenlaRa.Application.Amazon.DTOs;
using RenlaRa.Application.Amazon.Queries;
using RenlaRa.Application.Banking.DTOs;
using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Application.Transactions.Coordinators;
using RenlaRa.Application.Transactions.DTOs;

namespace RenlaRa.Desktop.ViewModels.Banking;

public partial class CategorizationAssistantViewModel
{
	#region Amazon Batch Processing (Early Phase)

	/// <summary>
	/// Process Amazon transactions in batch during the initial queue processing phase.
	/// For each Amazon transaction, finds the best match and creates splits with AI categorization.
	/// </summary>
	/// <param name="items">All decision items from the queue</param>
	/// <param name="pendingDtos">All pending DTOs from the queue (parallel list with items)</param>
	/// <returns>Batch result indicating how many were processed</returns>
	private async Task<AmazonBatchResult> ProcessAmazonTransactionsInBatchAsync(
		List<DecisionItem> items,
		List<PendingTransactionDto> pendingDtos)
	{
		// Filter to Amazon transactions
		var amazonTransactions = items
			.Where(i => CheckIsAmazonTransaction(i.Transaction))
			.Select(i => i.Transaction)
			.ToList();

		// Returns an empty result without calling the coordinator when there is nothing to
		// process.
		if (amazonTransactions.Count == 0)
			return new AmazonBatchResult();

		// Create progress reporter that maps to UI
		var progress = new Progress<AmazonBatchProgress>(p =>
		{
			// `Progress<T>` posts to the context captured when it is constructed. UI properties
			// can be set here as long as this method starts on the UI thread.
			CurrentPayee = p.CurrentPayee;
			CurrentAISuggestion = p.Message;
			AiProcessedCount = p.Current;

			// Update current transaction for display
			var tx = amazonTransactions.FirstOrDefault(t =>
				string.Equals(t.PayeeDisplayName, p.CurrentPayee, StringComparison.OrdinalIgnoreCase) ||
				string.Equals(t.PayeeOriginalName, p.CurrentPayee, StringComparison.OrdinalIgnoreCase));
			if (tx != null)
				CurrentTransaction = tx;
		});

		// Without an active `_cts`, `default` passes a token that never cancels.
		var result = await _amazonCoordinator.ProcessBatchAsync(
			amazonTransactions,
			_cts?.Token ?? default,
			progress);

		// These counters are added to, not replaced, so totals accumulate across every batch run
		// in this session.
		AmazonAutoMatchedCount += result.MatchedCount;
		AmazonSplitsGenerated += result.SplitsCreated;
		AmazonUnmatchedCount += result.UnmatchedCount;

		return result;
	}

	/// <summary>
	/// Get AI category suggestion for an Amazon order item.
	/// </summary>
	private async Task<TransactionSuggestion> GetCategorySuggestionForAmazonItemAsync(
		TransactionDto parentTransaction,
		string itemDescription)
	{
		return await _amazonCoordinator.GetCategorySuggestionForItemAsync(
			itemDescription,
			parentTransaction.AccountId,
			parentTransaction.Date,
			_cts?.Token ?? default);
	}

	#endregion

	#region Per-Transaction Amazon Matching

	private async Task CheckAmazonDataAvailabilityAsync(DateOnly transactionDate)
	{
		try
		{
			// The 7 is passed as the range argument around the transaction date.
			var result = await _mediator.Send(new CheckAmazonDataAvailabilityQuery(transactionDate, 7));
			HasAmazonDataForDate = result.HasDataInRange;

			// Show prompt to import Amazon data when none is available
			ShowAmazonImportPrompt = !result.HasDataInRange;

			if (!result.HasDataInRange)
			{
				_logger.LogInformation(
					"No Amazon orders found for transaction date {Date}. Last import: {LastImport}",
					transactionDate, result.LastImport);
			}
			else
			{
				_logger.LogInformation(
					"Found {Count} Amazon orders in date range for transaction date {Date}",
					result.OrdersInRange, transactionDate);
			}
		}
		catch (Exception ex)
		{
			_logger.LogWarning(ex, "Failed to check Amazon data availability");
			// A failed check hides both the match data and the import prompt, so a lookup error is
			// not shown as a request to import.
			HasAmazonDataForDate = false;
			ShowAmazonImportPrompt = false;
		}
	}

	/// <summary>
	/// Find matching Amazon orders for the current transaction and populate the UI.
	/// </summary>
	private async Task FindAmazonMatchesAsync()
	{
		if (CurrentTransaction == null)
		{
			ShowAmazonMatchUI = false;
			return;
		}

		try
		{
			var result = await _amazonCoordinator.FindMatchesAsync(
				CurrentTransaction,
				_cts?.Token ?? default);

			// Old candidates, the selection and the preview are cleared before the result is
			// examined, so stale data never outlives a new search.
			AmazonMatchCandidates.Clear();
			SelectedAmazonMatch = null;
			SplitPreviewItems.Clear();

			if (result.HasMatches)
			{
				foreach (var candidate in result.Candidates)
				{
					_logger.LogDebug("Adding match candidate: Order {OrderNum}, {ItemCount} items, Items.Count={ActualCount}",
						candidate.AmazonOrderNumber, candidate.ItemCount, candidate.Items.Count);
					foreach (var item in candidate.Items)
					{
						_logger.LogDebug("  Item from service: '{Title}' x{Qty} = {Total:C}",
							item.ProductTitle, item.Quantity, item.LineTotal);
					}
					AmazonMatchCandidates.Add(new AmazonMatchCandidateViewModel(candidate));
				}

				ShowAmazonMatchUI = true;
				ShowAmazonImportPrompt = false;
				_logger.LogInformation("Found {Count} Amazon order matches for transaction '{Payee}'",
					result.Candidates.Count, CurrentTransaction.PayeeDisplayName);

				// Auto-select if best match is very high confidence, or if it's a refund match
				if (result.BestMatch != null &&
				    (result.BestMatch.Score >= 85 || result.BestMatch.IsRefundMatch))
				{
					_logger.LogDebug("Auto-selecting best match: Score={Score}, IsRefund={IsRefund}",
						result.BestMatch.Score, result.BestMatch.IsRefundMatch);
					// This assumes the candidates come back with the best match first.
					// Auto-selection needs a score of at least 85, or a refund match at any score.
					await SelectAmazonMatchAsync(AmazonMatchCandidates.First());
				}
			}
			else
			{
				ShowAmazonMatchUI = false;
				ShowNoAmazonMatchesFound = true;
				// The transaction is still flagged as Amazon even with no matching order, so the
				// "no matches" state can be shown.
				IsAmazonTransaction = true;
				_logger.LogInformation("No Amazon order matches found for transaction '{Payee}'",
					CurrentTransaction.PayeeDisplayName);
			}
		}
		catch (Exception ex)
		{
			_logger.LogWarning(ex, "Failed to find Amazon matches");
			ShowAmazonMatchUI = false;
			ShowNoAmazonMatchesFound = false;
		}
	}

	/// <summary>
	/// Select an Amazon match and populate the split preview.
	/// </summary>
	[RelayCommand]
	private async Task SelectAmazonMatchAsync(AmazonMatchCandidateViewModel candidate)
	{
		_logger.LogDebug("SelectAmazonMatch called with candidate: {OrderNum}, Items count: {Count}",
			candidate?.AmazonOrderNumber ?? "(null)", candidate?.Items.Count ?? 0);

		// Deselect previous
		if (SelectedAmazonMatch != null)
			SelectedAmazonMatch.IsSelected = false;

		// A null candidate clears the selection and the preview. No categorization runs in that
		// case.
		SelectedAmazonMatch = candidate;
		if (candidate != null)
		{
			candidate.IsSelected = true;
			_logger.LogDebug("Amazon match has {ItemCount} items:", candidate.Items.Count);
			foreach (var item in candidate.Items)
			{
				_logger.LogDebug("  - '{Title}' x{Qty} = {Total:C}",
					item.ProductTitle, item.Quantity, item.LineTotal);
			}
			UpdateSplitPreview(candidate);
			_logger.LogDebug("After UpdateSplitPreview: SplitPreviewItems.Count = {Count}", SplitPreviewItems.Count);

			// Auto-categorize split items using AI
			await AutoCategorizeSplitsAsync();
		}
		else
		{
			SplitPreviewItems.Clear();
		}
	}

	/// <summary>
	/// Auto-categorize uncategorized split items using AI.
	/// </summary>
	private async Task AutoCategorizeSplitsAsync()
	{
		// Nothing is sent when there are no splits or no current transaction.
		if (SplitPreviewItems.Count == 0 || CurrentTransaction == null)
			return;

		IsCategorizingAmazonSplits = true;

		try
		{
			// Mark all uncategorized splits as categorizing
			foreach (var split in SplitPreviewItems.Where(s => !s.HasCategory))
				split.IsCategorizingAI = true;

			// The amount is re-signed from its absolute value, so a preview amount of 12.50 or
			// -12.50 becomes -12.50 when `SplitSignForCurrentTransaction` is -1.
			var lines = SplitPreviewItems
				.Where(s => !s.HasCategory)
				.Select(s => new SplitLineRequest
				{
					Description = s.Description,
					Amount = SplitSignForCurrentTransaction * Math.Abs(s.Amount),
					CategoryId = s.CategoryId,
					AmazonCategory = s.AmazonCategory
				})
				.ToList();

			if (lines.Count > 0)
			{
				var suggestions = await _splitCoordinator.CategorizeSplitBatchAsync(
					lines,
					CurrentTransaction.AccountId,
					CurrentTransaction.Date,
					_cts?.Token ?? default);

				// Apply suggestions back to the split preview items
				var uncategorizedSplits = SplitPreviewItems.Where(s => !s.HasCategory).ToList();
				// Suggestions are paired with splits by position, so the coordinator must return
				// them in the same order as the request lines. Both lists come from the same
				// `!HasCategory` filter over the same collection. If fewer suggestions come back,
				// the remaining splits stay uncategorized. Extra suggestions are ignored.
				for (var i = 0; i < uncategorizedSplits.Count && i < suggestions.Count; i++)
				{
					var suggestion = suggestions[i];
					var split = uncategorizedSplits[i];

					if (suggestion.SuggestedCategoryId.HasValue)
					{
						split.CategoryId = suggestion.SuggestedCategoryId;
						split.CategoryName = suggestion.SuggestedCategoryPath ??
							suggestion.SuggestedCategoryName ??
							_allCategories.FirstOrDefault(c => c.Id == suggestion.SuggestedCategoryId)?.FullPath;
						_logger.LogDebug("AI categorized split '{Item}' as '{Category}'",
							split.Description, split.CategoryName);
					}
				}
			}
		}
		catch (Exception ex)
		{
			_logger.LogWarning(ex, "Failed to auto-categorize Amazon splits");
		}
		finally
		{
			// Clear categorizing state
			foreach (var split in SplitPreviewItems)
				split.IsCategorizingAI = false;

			IsCategorizingAmazonSplits = false;
		}
	}

	/// <summary>
	/// Populate the split preview from the selected Amazon match.
	/// </summary>
	private void UpdateSplitPreview(AmazonMatchCandidateViewModel candidate)
	{
		_logger.LogDebug("UpdateSplitPreview called for order {OrderNum}",
			candidate.AmazonOrderNumber);

		SplitPreviewItems.Clear();

		_logger.LogDebug("Iterating through {Count} items from candidate",
			candidate.Items.Count);
		foreach (var item in candidate.Items)
		{
			_logger.LogDebug("Creating split preview for: '{Title}' x{Qty} = {Total:C}",
				item.ProductTitle, item.Quantity, item.LineTotal);
			var splitItem = SplitPreviewItemViewModel.FromOrderItem(
				item.ItemId,
				item.ProductTitle,
				item.Quantity,
				item.LineTotal,
				item.CategoryId,
				item.CategoryName,
				item.AmazonCategory);
			_logger.LogDebug("Created SplitPreviewItemViewModel: Description='{Desc}', Amount={Amt:C}",
				splitItem.Description, splitItem.Amount);
			SplitPreviewItems.Add(splitItem);
		}

		// Add shipping if present
		if (candidate.ShippingTotal > 0)
		{
			_logger.LogDebug("Adding shipping split: {Total:C}", candidate.ShippingTotal);
			SplitPreviewItems.Add(SplitPreviewItemViewModel.ForShipping(candidate.ShippingTotal));
		}

		_logger.LogDebug("UpdateSplitPreview complete: SplitPreviewItems.Count = {Count}", SplitPreviewItems.Count);
	}

	/// <summary>
	/// Accept the selected Amazon match and enter split categorization mode.
	/// </summary>
	[RelayCommand]
	private async Task AcceptAmazonMatchAsync()
	{
		if (SelectedAmazonMatch == null || CurrentTransaction == null)
			return;

		// Ensure there's at least one item in the split preview
		_logger.LogInformation("Entering split categorization mode for order {OrderId} with {Count} items",
			SelectedAmazonMatch.AmazonOrderNumber, SplitPreviewItems.Count);
		for (var i = 0; i < SplitPreviewItems.Count; i++)
		{
			var item = SplitPreviewItems[i];
			_logger.LogDebug("  Split item {Index}: '{Description}' = {Amount:C}",
				i, item.Description, item.Amount);
		}

		// The preview can be empty here if it was cleared after selection, so it is rebuilt from
		// the selected match. It can still be empty if the order has no items.
		if (SplitPreviewItems.Count == 0)
		{
			_logger.LogWarning("No split items found! Selected match has {ItemCount} items",
				SelectedAmazonMatch.ItemCount);
			// Re-populate split preview if it's empty
			UpdateSplitPreview(SelectedAmazonMatch);
			_logger.LogInformation("After re-populate: {Count} split items", SplitPreviewItems.Count);
		}

		// Enter window-based categorization flow
		IsCategoringSplits = true;
		CurrentSplitIndex = 0;
		SelectedSplitCategoryId = null;
		CanGoBack = true;
		ShowAmazonMatchUI = false;

		// Trigger UI refresh for dynamic properties
		OnPropertyChanged(nameof(CurrentSplitItem));
		OnPropertyChanged(nameof(TotalSplitCount));
		OnPropertyChanged(nameof(CurrentSplitNumber));
		_logger.LogDebug("CurrentSplitItem: {Item}, TotalSplitCount: {Count}",
			CurrentSplitItem?.Description ?? "(null)", TotalSplitCount);

		// Auto-categorize first item
		await AutoCategorizeSplitAsync();
	}

	/// <summary>
	/// Finalize the Amazon split after all items are categorized.
	/// Creates parent transaction with $0, then applies splits.
	/// </summary>
	private async Task FinalizeAmazonSplitsAsync()
	{
		if (SelectedAmazonMatch == null || CurrentTransaction == null)
			return;

		try
		{
			// If no items parsed from order, fall back to standard categorization
			if (SplitPreviewItems.Count == 0)
			{
				_logger.LogWarning(
					"No Amazon items found for order {OrderId} - falling back to standard categorization",
					SelectedAmazonMatch.AmazonOrderNumber);

				// Clear Amazon state and use standard flow
				AiErrorMessage = "No items found in Amazon order. Please categorize manually.";
				ShowAmazonMatchUI = false;
				// Returning after the reset leaves the transaction in the queue for standard
				// categorization.
				ResetAmazonState();
				return;
			}

			// Build split requests from the preview items (preserve sign for expenses/income)
			var splitRequests = SplitPreviewItems.Select(s => new SplitLineRequest
			{
				Description = s.Description,
				Amount = SplitSignForCurrentTransaction * Math.Abs(s.Amount),
				CategoryId = s.CategoryId,
				AmazonCategory = s.AmazonCategory
			}).ToList();

			// Validate splits balance to transaction total
			// Skip strict validation if single split (parser may have failed) to allow fallback behavior
			var isSingleSplitFallback = SplitPreviewItems.Count == 1;
			// With exactly one split, the relaxed flag is passed so that a lone line whose amount
			// differs from the transaction total can still be recorded.
			var validation = _splitCoordinator.Validate(
				CurrentTransaction.Amount, splitRequests, isSingleSplitFallback);
			if (!validation.IsValid)
			{
				AiErrorMessage = validation.Error ?? "Split amounts do not balance to the transaction total.";
				_logger.LogWarning(
					"Split validation failed for transaction {Id}: {Error}",
					CurrentTransaction.Id, validation.Error);

				// Keep split preview visible so user can fix the issue
				ShowAmazonMatchUI = true;
				// Nothing is recorded when validation fails. The preview stays open so amounts or
				// items can be corrected.
				return;
			}

			// Build category assignments from split preview items (items only, not shipping)
			var categoryAssignments = SplitPreviewItems
				.Where(s => s.ItemId.HasValue && s.CategoryId.HasValue)
				.ToDictionary(s => s.ItemId!.Value, s => s.CategoryId!.Value);

			// Find shipping category if any
			var shippingSplit = SplitPreviewItems.FirstOrDefault(s => s.IsShipping);
			// Null when there is no shipping split or it has no category yet.
			var shippingCategoryId = shippingSplit?.CategoryId;

			// Build filtered item amounts - excludes items not selected by user (e.g., refunds)
			IReadOnlyDictionary<Guid, decimal>? filteredItemAmounts = null;
			var itemSplits = SplitPreviewItems.Where(s => s.ItemId.HasValue && !s.IsShipping).ToList();
			if (itemSplits.Count > 0)
			{
				// These amounts are taken as shown in the preview, not re-signed the way
				// `splitRequests` are. Shipping is excluded, and this stays null when no item
				// lines remain.
				filteredItemAmounts = itemSplits.ToDictionary(s => s.ItemId!.Value, s => s.Amount);
				_logger.LogDebug("Passing {Count} filtered items to ApplyMatchAsync (amounts from UI)",
					filteredItemAmounts.Count);
			}

			// Apply the match (creates $0 parent + split children)
			// Pass filtered amounts if user excluded items (e.g., indicated refund)
			await _amazonCoordinator.ApplyMatchAsync(
				SelectedAmazonMatch.OrderId,
				CurrentTransaction.Id,
				SelectedAmazonMatch.Confidence,
				categoryAssignments,
				shippingCategoryId,
				filteredItemAmounts,
				_cts?.Token ?? default,
				isRefundMatch: SelectedAmazonMatch.IsRefundMatch,
				chargeId: SelectedAmazonMatch.ChargeId);

			// `SplitPreviewItems.Count` includes the shipping line, so an order with 2 items plus
			// shipping adds 3.
			AmazonMatchesCreated++;
			AmazonSplitsGenerated += SplitPreviewItems.Count;

			_logger.LogInformation(
				"Created Amazon splits for transaction '{Payee}' from order {OrderId}",
				CurrentTransaction.PayeeDisplayName, SelectedAmazonMatch.AmazonOrderNumber);

			// Reset state and move to next transaction
			ResetAmazonState();
			IsCategoringSplits = false;
			CurrentSplitIndex = 0;
			CanGoBack = false;

			// Remove from queue and move to next
			if (_decisionQueue.TryPeek(out _))
				_decisionQueue.Dequeue();

			// This must run after the queue head is removed and Amazon state is reset, or the same
			// transaction would be shown again.
			await MoveToNextOrFinishAsync();
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Failed to create Amazon splits");
			AiErrorMessage = $"Failed to create splits: {ex.Message}";

			// Keep split UI visible so user can try again
			ShowAmazonMatchUI = true;
		}
	}

	/// <summary>
	/// Auto-categorize current split item using AI.
	/// </summary>
	[RelayCommand]
	private async Task AutoCategorizeSplitAsync()
	{
		if (CurrentSplitItem == null)
			return;

		var splitItem = CurrentSplitItem;
		try
		{
			splitItem.IsCategorizingAI = true;
			var suggestion = await _splitCoordinator.CategorizeSplitItemAsync(
				splitItem.Description,
				CurrentTransaction?.AccountId ?? Guid.Empty,
				CurrentTransaction?.Date ?? DateOnly.FromDateTime(DateTime.Today),
				_cts?.Token ?? default);

			// Only suggestions with confidence of at least 0.3 are applied here. The batch path in
			// `AutoCategorizeSplitsAsync` applies any suggestion that has a category id, with no
			// threshold.
			if (suggestion.SuggestedCategoryId.HasValue && suggestion.Confidence >= 0.3m)
			{
				splitItem.CategoryId = suggestion.SuggestedCategoryId;
				splitItem.CategoryName = suggestion.SuggestedCategoryPath ??
					suggestion.SuggestedCategoryName ??
					_allCategories.FirstOrDefault(c => c.Id == suggestion.SuggestedCategoryId)?.FullPath;
				if (ReferenceEquals(CurrentSplitItem, splitItem))
					SelectedSplitCategoryId = suggestion.SuggestedCategoryId;

				_logger.LogDebug("Auto-categorized split '{Item}' as '{Category}' ({Confidence}%, {Source})",
					splitItem.Description, splitItem.CategoryName,
					(int)(suggestion.Confidence * 100), suggestion.Source);
			}
			else
			{
				_logger.LogDebug("Could not auto-categorize split '{Item}'", CurrentSplitItem.Description);
			}
		}
		catch (Exception ex)
		{
			_logger.LogWarning(ex, "Failed to auto-categorize split '{Item}'", CurrentSplitItem?.Description);
		}
		finally
		{
			// `CurrentSplitItem` may point to a different item after the await, so the flag is
			// cleared on the item that was categorized.
			splitItem.IsCategorizingAI = false;
		}
	}

	#endregion
}
