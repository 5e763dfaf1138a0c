/*
 * Acts as the Banking Center's pending inbox: it sorts, filters and bulk-accepts staged bank rows
 * held in _allTransactions and opens them in a transaction editor. Commands go through MediatR,
 * and cache invalidation follows each save that succeeds. After changing the sort or filter state,
 * the code calls ApplyFilter, either directly or through a 300 ms debounce timer posted to the UI
 * thread. The bulk-accept commands ask for confirmation first, then send one accept command per
 * row. Only rows that succeed are removed, and the counts are refreshed either way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Amazon.Interfaces;
using RenlaRa.Application.Amazon.Queries;
using RenlaRa.Application.Banking.Commands;
using RenlaRa.Application.Banking.Queries;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Desktop.Helpers;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.ViewModels.Amazon;
using RenlaRa.Desktop.ViewModels.Common;
using TransactionType = RenlaRa.Domain.Transactions.BusinessType;
using RenlaRa.Domain.Banking;

namespace RenlaRa.Desktop.ViewModels.Banking;

/// <summary>
/// ViewModel for the Banking Center - a pending inbox for staged bank transactions.
/// This is separate from registers to protect the ledger from unreviewed import data.
/// </summary>
public partial class BankingCenterViewModel : ViewModelBase, INavigationAware, ICacheableViewModel
{
    #region Split Line Category

    /// <summary>
    /// Applies a category chosen on a split line row to the parent transaction's split and saves it.
    /// </summary>
    private async void OnSplitLineCategoryChanged(PendingTransactionRowViewModel splitLineRow)
    {
        // Rows that are not split-line displays, or that lack a parent or an index, are ignored,
        // because the index is needed to address parent.Splits.
        if (!splitLineRow.IsSplitLineDisplay || splitLineRow.ParentTransaction == null || !splitLineRow.SplitLineIndex.HasValue)
            return;

        var parent = splitLineRow.ParentTransaction;
        var splitIndex = splitLineRow.SplitLineIndex.Value;
        // Guards against an index that no longer fits the parent's list: with 3 splits, only
        // indexes 0 to 2 pass.
        if (splitIndex < 0 || splitIndex >= parent.Splits.Count)
            return;

        var split = parent.Splits[splitIndex];
        if (!string.IsNullOrWhiteSpace(splitLineRow.SelectedCategoryPath))
        {
            var splitPath = splitLineRow.SelectedCategoryPath;
            // Categories are scanned in list order, and the first one whose full path, name or
            // leaf name equals the text, ignoring case, wins. An earlier category that matches
            // only by leaf name can therefore beat a later one that matches by full path.
            var category = Categories.FirstOrDefault(c =>
                c.FullPath.Equals(splitPath, StringComparison.OrdinalIgnoreCase) ||
                c.Name.Equals(splitPath, StringComparison.OrdinalIgnoreCase) ||
                c.LeafName.Equals(splitPath, StringComparison.OrdinalIgnoreCase));

            // When no category matches, the split is left as it was, but the counters below are
            // still raised.
            if (category != null)
            {
                // The split changes in memory before the save, so it keeps the new category even
                // if Send throws. The failure is only logged.
                split.CategoryId = category.Id;
                split.CategoryName = category.Name;

                try
                {
                    await _mediator.Send(new UpdateTransactionSplitCategoryCommand(
                        parent.Id, splitIndex, category.Id, true, null, false, null));
                    // Invalidation runs only when Send returns without throwing.
                    _cacheInvalidationService?.InvalidateTransactions("SplitCategoryChange");
                    _logger?.LogDebug(
                        "Split category updated for transaction {Id}, split {Index}: {CategoryId}",
                        parent.Id, splitIndex, category.Id);
                }
                catch (Exception ex)
                {
                    _logger?.LogError(ex,
                        "Failed to save split category change for transaction {Id}, split {Index}",
                        parent.Id, splitIndex);
                }
            }
        }
        else
        {
            // A blank path clears the split in memory only; this branch sends no command.
            split.CategoryId = null;
            split.CategoryName = null;
        }

        // These are raised on every path that gets past the guards, whether or not a category was
        // found.
        OnPropertyChanged(nameof(UncategorizedCount));
        OnPropertyChanged(nameof(AssistantCount));
        OnPropertyChanged(nameof(CanFixAllUncategorized));
        OnPropertyChanged(nameof(CategorizedForReviewCount));
        OnPropertyChanged(nameof(HasCategorizedForReview));
    }

    #endregion

    #region Sorting Properties

    /// <summary>
    /// Sorts transactions by the current sort column and direction, with Id as tie-breaker.
    /// </summary>
    private IEnumerable<PendingTransactionRowViewModel> ApplySorting(IEnumerable<PendingTransactionRowViewModel> transactions)
    {
        // Null text sorts as empty, so it comes first ascending and last descending. Null Spent or
        // Received counts as 0. An unrecognised column falls back to Date.
        IOrderedEnumerable<PendingTransactionRowViewModel> sorted = SortColumn switch
        {
            "Date" => SortAscending
                ? transactions.OrderBy(t => t.Date)
                : transactions.OrderByDescending(t => t.Date),
            "AccountName" => SortAscending
                ? transactions.OrderBy(t => t.AccountName ?? "")
                : transactions.OrderByDescending(t => t.AccountName ?? ""),
            "Payee" => SortAscending
                ? transactions.OrderBy(t => t.EditableDescription ?? t.Description ?? "")
                : transactions.OrderByDescending(t => t.EditableDescription ?? t.Description ?? ""),
            "Memo" => SortAscending
                ? transactions.OrderBy(t => t.Memo ?? "")
                : transactions.OrderByDescending(t => t.Memo ?? ""),
            "Amount" => SortAscending
                ? transactions.OrderBy(t => t.Amount)
                : transactions.OrderByDescending(t => t.Amount),
            "Spent" => SortAscending
                ? transactions.OrderBy(t => t.Spent.GetValueOrDefault())
                : transactions.OrderByDescending(t => t.Spent.GetValueOrDefault()),
            "Received" => SortAscending
                ? transactions.OrderBy(t => t.Received.GetValueOrDefault())
                : transactions.OrderByDescending(t => t.Received.GetValueOrDefault()),
            "Category" => SortAscending
                ? transactions.OrderBy(t => t.SelectedCategoryPath ?? "")
                : transactions.OrderByDescending(t => t.SelectedCategoryPath ?? ""),
            _ => SortAscending
                ? transactions.OrderBy(t => t.Date)
                : transactions.OrderByDescending(t => t.Date)
        };

        // Id always breaks ties in ascending order, whatever the main direction. Two rows with the
        // same date therefore keep a fixed relative order across refreshes.
        return sorted.ThenBy(t => t.Id);
    }

    /// <summary>
    /// Resets sorting to the default (Date descending).
    /// </summary>
    private void ResetToDefaultSort()
    {
        // Descending date means newest first. Both fields are set before the filter is re-applied,
        // in the same way SortBy does.
        SortColumn = "Date";
        SortAscending = false;
        ApplyFilter();
        _logger?.LogDebug("[BankingCenter] Sort reset to default (Date descending)");
    }

    /// <summary>
    /// Clicking the current column flips its direction. A new column starts descending for Date and
    /// Amount and ascending for the others. For example, Payee gives A–Z, Payee again gives Z–A,
    /// and then Date gives newest first.
    /// </summary>
    [RelayCommand]
    private void SortBy(string column)
    {
        // While AllowSorting is false, the click is ignored and SortColumn and SortAscending stay
        // unchanged.
        if (!AllowSorting)
        {
            _logger?.LogDebug("[BankingCenter] Sorting blocked - AllowSorting is disabled");
            return;
        }

        if (SortColumn == column)
        {
            SortAscending = !SortAscending;
        }
        else
        {
            SortColumn = column;
            SortAscending = column is not "Date" and not "Amount";
        }
        ApplyFilter();
    }

    #endregion

    #region Filter Properties

    /// <summary>
    /// Applies the filter after a short delay, restarting the delay on each call.
    /// </summary>
    private void DebounceApplyFilter()
    {
        // Each call stops and disposes the previous timer, so only the last call within 300 ms
        // fires. Typing "abc" quickly produces one filter run, 300 ms after the "c".
        _searchDebounceTimer?.Stop();
        _searchDebounceTimer?.Dispose();
        _searchDebounceTimer = new System.Timers.Timer(300);
        // With AutoReset off, the timer fires once per call.
        _searchDebounceTimer.AutoReset = false;
        // System.Timers.Timer raises Elapsed on a thread-pool thread, so ApplyFilter is posted to
        // Avalonia's UI thread instead of running there.
        _searchDebounceTimer.Elapsed += (_, _) => Dispatcher.UIThread.Post(ApplyFilter);
        _searchDebounceTimer.Start();
    }

    /// <summary>
    /// When the custom start date loses focus, fills in today's date as end date if missing,
    /// otherwise re-applies the filter.
    /// </summary>
    public void OnCustomStartDateLostFocus()
    {
        // Nothing happens unless the custom preset is active and a start date is set.
        if (SelectedDateRange != Common.DateRangePreset.Custom || !CustomStartDate.HasValue)
            return;

        if (!CustomEndDate.HasValue)
        {
            // A missing end date is filled with today, and the method returns without calling
            // DebounceApplyFilter itself.
            CustomEndDate = DateTime.Today;
            return;
        }

        DebounceApplyFilter();
    }

    /// <summary>
    /// Each clear command resets a single criterion to empty or to all-time.
    /// </summary>
    [RelayCommand]
    private void ClearPayeeSearch() => PayeeSearch = string.Empty;

    [RelayCommand]
    private void ClearCategorySearch() => CategorySearch = string.Empty;

    [RelayCommand]
    private void ClearAmountSearch() => AmountSearch = string.Empty;

    [RelayCommand]
    private void ClearDateFilter() => SelectedDateRange = Common.DateRangePreset.AllTime;

    /// <summary>
    /// Resets every criterion in turn, including the uncategorized, splits and review toggles, and
    /// sets ShowAll to true last.
    /// </summary>
    [RelayCommand]
    private void ClearAllFilters()
    {
        PayeeSearch = string.Empty;
        CategorySearch = string.Empty;
        AmountSearch = string.Empty;
        SelectedDateRange = Common.DateRangePreset.AllTime;
        ShowUncategorizedOnly = false;
        ShowSplitsOnly = false;
        CategoryReviewMode = false;
        ShowAll = true;  // Reset to show all toggle state
    }

    /// <summary>
    /// Gets transactions filtered by date range.
    /// </summary>
    private IEnumerable<PendingTransactionRowViewModel> GetDateFilteredTransactions()
    {
        var (startDate, endDate) = GetDateRange();

        // Excluded rows are dropped whatever the dates. The query is lazy, so it reads
        // _allTransactions only when it is enumerated.
        var filtered = _allTransactions.Where(t => t.Status != PendingTransactionStatus.Excluded);

        // A null bound leaves that side open, so (null, null) yields every non-excluded row.
        if (startDate.HasValue)
        {
            // DateOnly.FromDateTime drops the time, and both bounds are inclusive. A range of 1 to
            // 31 March keeps rows dated 31 March even when the end DateTime carries a time.
            var start = DateOnly.FromDateTime(startDate.Value);
            filtered = filtered.Where(t => t.Date >= start);
        }

        if (endDate.HasValue)
        {
            var end = DateOnly.FromDateTime(endDate.Value);
            filtered = filtered.Where(t => t.Date <= end);
        }

        return filtered;
    }

    /// <summary>
    /// Gets the date range for the selected quick filter or custom date range.
    /// </summary>
    private (DateTime? StartDate, DateTime? EndDate) GetDateRange()
    {
        // The raw custom dates are returned, and either may be null. A custom range with only a
        // start date is therefore open-ended.
        if (SelectedDateRange == Common.DateRangePreset.Custom)
        {
            return (CustomStartDate, CustomEndDate);
        }

        // All non-custom presets are turned into bounds by GetNullableDateRange.
        return SelectedDateRange.GetNullableDateRange();
    }

    #endregion

    #region Update Matched Transaction Categories

    /// <summary>
    /// Updates staged transaction categories for transactions that have Amazon order matches.
    /// After applying matches, update the displayed categories.
    /// </summary>
    private async Task UpdateMatchedTransactionCategoriesAsync()
    {
        try
        {
            // Call the backend to update transactions that have AmazonOrderId but no category
            // The backend handles finding categories from Amazon order items
            var query = new UpdateMatchedTransactionCategoriesCommand();
            // Any exception is caught and logged as a warning, not rethrown, so callers carry on
            // after a failure.
            var result = await _mediator.Send(query);

            // A log line is written only when rows changed. An unsuccessful result, or one with
            // zero updates, passes silently.
            if (result.Success && result.UpdatedCount > 0)
            {
                _logger?.LogInformation(
                    "[BankingCenter] Updated {Count} matched transactions with categories",
                    result.UpdatedCount);
            }
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "[BankingCenter] Failed to update matched transaction categories");
        }
    }

    /// <summary>
    /// Accept all transactions that have a category assigned, moving them to the register.
    /// </summary>
    [RelayCommand]
    private async Task AcceptAllCategorizedAsync()
    {
        // Find all categorized transactions in ForReview status
        var categorizedTransactions = _allTransactions
            .Where(t => (t.SelectedCategoryId.HasValue || (t.IsSplit && t.Splits.All(s => s.CategoryId.HasValue))) &&
                        t.Status == PendingTransactionStatus.ForReview)
            .ToList();

        // Qualifying rows are ForReview rows that have a category, or split rows where every line
        // has one. A split row with no lines also qualifies, because All returns true on an empty
        // sequence. With nothing to accept, no dialog is shown.
        if (categorizedTransactions.Count == 0)
            return;

        // The noun is pluralised by count: 1 gives "transaction" and 3 gives "transactions".
        var confirmed = await ShowConfirmationAsync(
            "Accept Categorized",
            $"Accept {categorizedTransactions.Count} categorized transaction{(categorizedTransactions.Count == 1 ? "" : "s")}?\n\n" +
            "They will be moved to your register.",
            "Accept");

        if (!confirmed)
            return;

        _logger?.LogInformation(
            "[BankingCenter] Accepting {Count} categorized transactions",
            categorizedTransactions.Count);

        // If transfer resolution returns null, the whole batch stops before any accept command is
        // sent.
        var transferMatchIds = await ResolveTransferMatchesForBatchAsync(categorizedTransactions);
        if (transferMatchIds == null)
            return;

        var accepted = new List<PendingTransactionRowViewModel>();
        foreach (var transaction in categorizedTransactions)
        {
            // Transfers that name a target account but got no resolved match id are skipped, so
            // they stay in the inbox.
            if (!transferMatchIds.ContainsKey(transaction.Id) && transaction.IsTransfer &&
                transaction.TransferAccountId != null)
                continue;

            try
            {
                // A row without an entry leaves transferMatchId at its default value, which is
                // passed on as is.
                transferMatchIds.TryGetValue(transaction.Id, out var transferMatchId);
                // Transfers send only the transfer account and match, and other rows send only the
                // category, so the two never mix.
                var command = new AcceptPendingTransactionCommand(
                    transaction.Id,
                    CategoryId: transaction.IsTransfer ? null : transaction.SelectedCategoryId,
                    TransferAccountId: transaction.IsTransfer ? transaction.TransferAccountId : null,
                    TransferMatchTransactionId: transferMatchId);
                var result = await _mediator.Send(command);
                // Only successful results mark a row Accepted. Unsuccessful or throwing rows stay
                // put, and the loop continues with the next row.
                if (result.Success)
                {
                    transaction.Status = PendingTransactionStatus.Accepted;
                    accepted.Add(transaction);
                }
            }
            catch (Exception ex)
            {
                _logger?.LogWarning(ex, "[BankingCenter] Failed to accept transaction {Id}", transaction.Id);
            }
        }

        if (accepted.Count > 0)
        {
            // Rows are removed through an id set, and the cache is invalidated only if at least
            // one row was accepted.
            var acceptedIds = new HashSet<Guid>(accepted.Select(t => t.Id));
            _allTransactions.RemoveAll(t => acceptedIds.Contains(t.Id));
            _cacheInvalidationService?.InvalidateAll("BankingAcceptCategorized");
        }

        // These refreshes run even when nothing was accepted, so selection is cleared and counts
        // are recomputed after a fully failed batch too.
        SelectAll = false;
        UpdateTransactionCounts();
        ApplyFilter();
        OnPropertyChanged(nameof(HasTransactions));
        OnPropertyChanged(nameof(ShowEmptyState));
    }

    /// <summary>
    /// Accept all Amazon order match transactions with 80%+ confidence.
    /// </summary>
    [RelayCommand]
    private async Task AcceptAllHighConfidenceMatchesAsync()
    {
        // The threshold is inclusive: 80 qualifies and 79 does not, and a null confidence never
        // does. Unlike the categorized accept, any status except Excluded is taken, and no
        // transfer resolution happens.
        var highConfidenceMatches = _allTransactions
            .Where(t => t.MatchConfidencePercent != null && t.MatchConfidencePercent >= 80 &&
                        t.Status != PendingTransactionStatus.Excluded)
            .ToList();

        if (highConfidenceMatches.Count == 0)
            return;

        var confirmed = await ShowConfirmationAsync(
            "Accept Amazon Matches",
            $"Accept {highConfidenceMatches.Count} high-confidence Amazon match{(highConfidenceMatches.Count == 1 ? "" : "es")}?\n\n" +
            "They will be moved to your register.",
            "Accept");

        if (!confirmed)
            return;

        _logger?.LogInformation(
            "[BankingCenter] Accepting {Count} high-confidence matches",
            highConfidenceMatches.Count);

        var accepted = new List<PendingTransactionRowViewModel>();
        foreach (var transaction in highConfidenceMatches)
        {
            try
            {
                // Only the id and the current category are sent, with no transfer fields.
                var command = new AcceptPendingTransactionCommand(
                    transaction.Id,
                    transaction.SelectedCategoryId);
                var result = await _mediator.Send(command);
                if (result.Success)
                {
                    // Successful rows are marked Matched rather than Accepted before they are
                    // removed below.
                    transaction.Status = PendingTransactionStatus.Matched;
                    accepted.Add(transaction);
                }
            }
            catch (Exception ex)
            {
                _logger?.LogWarning(ex, "[BankingCenter] Failed to accept high-confidence match {Id}", transaction.Id);
            }
        }

        if (accepted.Count > 0)
        {
            var acceptedIds = new HashSet<Guid>(accepted.Select(t => t.Id));
            _allTransactions.RemoveAll(t => acceptedIds.Contains(t.Id));
            _cacheInvalidationService?.InvalidateAll("BankingAcceptHighConfidence");
        }

        SelectAll = false;
        UpdateTransactionCounts();
        ApplyFilter();
        OnPropertyChanged(nameof(HasTransactions));
        OnPropertyChanged(nameof(ShowEmptyState));
    }

    /// <summary>
    /// Open the transaction editor for a pending transaction.
    /// </summary>
    [RelayCommand]
    private async Task OpenTransactionEditorAsync(PendingTransactionRowViewModel transaction)
    {
        // A split-line row is swapped for its parent, so the editor always works on the whole
        // transaction.
        if (transaction.IsSplitLineDisplay && transaction.ParentTransaction != null)
            transaction = transaction.ParentTransaction;

        _transactionForEdit = transaction;

        // Prefill editor from pending transaction data
        TransactionEditorViewModel = new Transactions.TransactionEditorViewModel(
            _mediator, null, _amazonMatchingService, _amazonCoordinator, null, _navigationService)
        {
            IsReconciledStatusVisible = _userPreferencesService?.UnlockReconciledTransactions ?? false
        };
        // Dropdown data must finish loading first, because the Accounts list is searched below.
        await TransactionEditorViewModel.RefreshDropdownDataAsync();
        TransactionEditorViewModel.SetPendingTransactionEditMode(transaction.Id);

        // Set basic fields
        TransactionEditorViewModel.Date = transaction.Date.ToDateTime(TimeOnly.MinValue);
        TransactionEditorViewModel.Payee = transaction.EditableDescription ?? transaction.Description;
        // The editor takes a positive amount plus an expense flag. For example, -42.50 becomes
        // 42.50 with IsExpense true, and 0 is not an expense.
        TransactionEditorViewModel.Amount = Math.Abs(transaction.Amount);
        TransactionEditorViewModel.IsExpense = transaction.Amount < 0;
        TransactionEditorViewModel.Memo = transaction.Memo;
        TransactionEditorViewModel.IsBusiness = transaction.TransactionType == TransactionType.Business;

        // Set account - use the card's AccountId if available, otherwise transaction's AccountId
        var accountIdToMatch = SelectedAccount?.AccountId is { } accountId && accountId != Guid.Empty
            ? accountId
            : transaction.AccountId;
        // If no listed account has the chosen id, the editor's account selection is left
        // unchanged.
        var matchingAccount = TransactionEditorViewModel.Accounts.FirstOrDefault(a => a.Id == accountIdToMatch);
        if (matchingAccount != null)
            TransactionEditorViewModel.SelectedAccount = matchingAccount;

        // Restore matched category from Amazon order OR AI recommendation
        if (!string.IsNullOrEmpty(transaction.SelectedCategoryPath))
        {
            TransactionEditorViewModel.Category = transaction.SelectedCategoryPath;
        }

        // If this is a transfer, set transfer fields
        if (transaction.IsTransfer)
        {
            TransactionEditorViewModel.IsTransfer = true;
            TransactionEditorViewModel.TransferAccountName = transaction.TransferAccountName;

            // IMPORTANT: Also set Category with transfer format so the dropdown shows the correct selection
            // The dropdown displays these transfer categories and matches based on Category string value
            if (!string.IsNullOrEmpty(transaction.TransferAccountName))
            {
                // This overrides any category path set above. TransferAccountName "Savings"
                // becomes "[Savings]".
                TransactionEditorViewModel.Category = $"[{transaction.TransferAccountName}]";
            }
        }

        // Handle splits (from user selection or AI detection)
        if (transaction.IsSplit && transaction.Splits.Count > 0)
        {
            // Split amounts take the parent's sign. An Amount of -100 with splits of 60 and 40
            // passes -60 and -40, while positive totals pass through unchanged.
            var signMultiplier = transaction.Amount < 0 ? -1 : 1; // Splits use absolute values, need to preserve sign
            var splitData = transaction.Splits.Select(s => (
                s.CategoryName,
                s.Amount * signMultiplier,
                s.Memo,
                false));
            TransactionEditorViewModel.IsSplit = true;
            // The split editor is seeded with the editor's absolute Amount as the total.
            TransactionEditorViewModel.SplitEditor.InitializeSplits(TransactionEditorViewModel.Amount, splitData);
        }

        // Set up callbacks
        TransactionEditorViewModel.OnSave = OnTransactionEditorSave;
        // The save and cancel callbacks are wired before the dialog opens, so both handlers are
        // set before the user can act.
        TransactionEditorViewModel.OnCancel = OnTransactionEditorCancel;

        // The dialog flag is set last, once every field is filled, and IsAnyDialogOpen is raised
        // alongside it.
        IsTransactionEditorDialogOpen = true;
        OnPropertyChanged(nameof(IsAnyDialogOpen));
    }

    /// <summary>
    /// Open the transaction editor with Amazon order match automatically started.
    /// </summary>
    [RelayCommand]
    private async Task OpenAmazonMatchEditorAsync(PendingTransactionRowViewModel transaction)
    {
        // First open the normal editor
        await OpenTransactionEditorAsync(transaction);

        // Then start the Amazon matching process if not already matched
        if (TransactionEditorViewModel != null &&
            transaction.HasAmazonOrderMatch &&
            TransactionEditorViewModel.CanMatchAmazon)
        {
            // Trigger the Amazon order match in the editor
            await TransactionEditorViewModel.MatchAmazonOrderCommand.ExecuteAsync(null);
        }
    }

    #endregion
}
