/*
 * Filters, counts and lists pending transaction rows, resolves which existing transaction each
 * transfer row should link to in a batch match, and copies one row's category onto rows with the
 * same payee. ApplyFilter is the main path: it runs ApplyNonStatusFilters over _allTransactions,
 * keeps rows accepted by any enabled status toggle, totals debits and credits, sorts, optionally
 * expands split rows into per-line display rows, replaces the bound Transactions collection and
 * then calls UpdateTransactionCounts. _allTransactions is the shared source for every filter,
 * count, suggestion list and auto-apply search here. ResolveTransferMatchesForBatchAsync returns
 * null when the user cancels the whole batch, and otherwise returns a map from row id to the
 * chosen match.
 */
using System.Collections;
using System.ComponentModel;
using Avalonia.Controls.ApplicationLifetimes;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.Extensions.Logging;
using Avalonia.Controls;
using RenlaRa.Application.Accounts.Commands;
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Application.Accounts.Queries;
using RenlaRa.Application.Amazon.DTOs;
using RenlaRa.Application.Payees.DTOs;
using RenlaRa.Application.Payees.Queries.GetMostUsedPayees;
using RenlaRa.Application.Banking.DTOs;
using RenlaRa.Application.Banking.Commands;
using RenlaRa.Application.Banking.Queries;
using RenlaRa.Application.Categories;
using RenlaRa.Application.Categories.Commands;
using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Application.Categories.Queries;
using RenlaRa.Desktop.Dialogs;
using RenlaRa.Application.Payees.Queries;
using RenlaRa.Desktop.Helpers;
using RenlaRa.Desktop.Services;
using RenlaRa.Domain;
using RenlaRa.Domain.Banking;
using RenlaRa.Domain.Entities;

namespace RenlaRa.Desktop.ViewModels.Banking;

public partial class BankingCenterViewModel : ViewModelBase, INavigationAware, ICacheableViewModel
{
    #region Batch Match - Transfer Resolution

    /// <summary>
    /// Resolves which transaction each transfer row should be matched to for batch matching.
    /// Flags ambiguous rows and batches them into a single review dialog.
    /// </summary>
    private async Task<Dictionary<Guid, Guid?>> ResolveTransferMatchesForBatchAsync(List<PendingTransactionRowViewModel> transactions)
    {
        // Maps a row id to the transaction it should be linked to, with null meaning no existing
        // transaction is matched; ambiguous rows are held back in the second list until the review
        // dialog is answered.
        var result = new Dictionary<Guid, Guid?>();
        var ambiguousTransfers = new List<(PendingTransactionRowViewModel Txn, IReadOnlyList<TransferMatchCandidateDto> Candidates)>();

        foreach (var txn in transactions)
        {
            // Non-transfer rows and transfers without a target account never query for candidates.
            if (!txn.IsTransfer || txn.TransferAccountId is null)
            {
                result[txn.Id] = null;
                continue;
            }

            try
            {
                // The amount is passed as its magnitude, so a -50.00 row and a 50.00 row both
                // search for 50.00.
                var candidates = await _mediator.Send(new FindTransferMatchCandidatesQuery(
                    txn.Id, txn.TransferAccountId.Value, Math.Abs(txn.Amount), txn.Date));

                if (candidates.Count == 0)
                {
                    result[txn.Id] = null;
                }
                else if (candidates.Count == 1)
                {
                    result[txn.Id] = candidates[0].TransactionId;
                }
                else if (candidates.Select(c => (c.PayeeName ?? "").Trim()).Distinct(StringComparer.OrdinalIgnoreCase).Count() <= 1)
                {
                    // Several candidates that share one payee name after trimming and ignoring
                    // case, with a null name counted as empty, are treated as equivalent and the
                    // first one is taken; for example " ACME " and "acme" count as one name.
                    result[txn.Id] = candidates[0].TransactionId;
                }
                else
                {
                    // Only candidates with differing payee names reach the dialog.
                    ambiguousTransfers.Add((txn, candidates));
                }
            }
            catch (Exception ex)
            {
                // A failed lookup turns into "no match" for that row only, and the loop goes on
                // with the rest of the batch.
                _logger?.LogWarning(ex, "Failed to check transfer match for {Id}, will create new", txn.Id);
                result[txn.Id] = null;
            }
        }

        // When nothing is ambiguous, no dialog is shown.
        if (ambiguousTransfers.Count == 0)
            return result;

        // Show review dialog for ambiguous transfers
        var mainWindow = (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
        // Without a desktop main window, execution falls through to the loop at the end, which
        // sets every ambiguous row to null.
        if (mainWindow is not null)
        {
            // The first candidate is preselected through IsSelected on index 0, and its account
            // name is used as the destination in the description; a missing source account name
            // shows as "Account".
            var items = ambiguousTransfers.Select(at => new BatchTransferReviewItem
            {
                SourceTransactionId = at.Txn.Id,
                SourceDescription = (at.Txn.AccountName ?? "Account") + " → " + at.Candidates[0].AccountName,
                AmountDisplay = Math.Abs(at.Txn.Amount).ToString("C2"),
                DateDisplay = at.Txn.Date.ToString("MM/dd"),
                Candidates = at.Candidates.Select((c, i) => new SelectableMatchCandidate
                {
                    TransactionId = c.TransactionId,
                    AccountName = c.AccountName,
                    Date = c.Date,
                    PayeeName = c.PayeeName,
                    Amount = c.Amount,
                    IsSelected = i == 0
                }).ToList()
            }).ToList();

            var (batchResult, selections) = await BatchTransferReviewDialog.ShowAsync(mainWindow, items);

            switch (batchResult)
            {
                case BatchTransferReviewResult.Cancel:
                    return null; // cancel entire batch
                // Unlike the fallback at the end, this leaves the ambiguous ids out of the
                // dictionary entirely instead of setting them to null, so looking them up finds no
                // key.
                case BatchTransferReviewResult.SkipAmbiguous:
                    return result; // ambiguous rows are left unresolved
                case BatchTransferReviewResult.Confirm:
                    // Each returned selection adds or overwrites the entry for its source row.
                    foreach (var (id, matchId) in selections)
                        result[id] = matchId;
                    return result;
            }
        }

        // No dialog result — treat ambiguous as create new
        foreach (var (txn, _) in ambiguousTransfers)
            result[txn.Id] = null;

        // Also reached when the dialog returns a value that none of the three cases handle.
        return result;
    }

    /// <summary>
    /// Automatically applies a category to other transactions
    /// with the same payee name or description.
    /// </summary>
    private async Task AutoApplyCategoryToMatchingPayeesAsync(PendingTransactionRowViewModel sourceTransaction)
    {
        // An edited description takes precedence over the imported one. The payee name is matched
        // as a separate, alternative key.
        var payeeToMatch = sourceTransaction.EditableDescription ?? sourceTransaction.Description;
        var payeeNameToMatch = sourceTransaction.PayeeName;

        if (string.IsNullOrWhiteSpace(payeeToMatch) && string.IsNullOrWhiteSpace(payeeNameToMatch))
            return;

        // Skips the source row itself, transfers, splits, Amazon rows that already have an order
        // match, rows whose category was set manually, and rows that already have the source's
        // category. A row qualifies when either of its description fields equals the source
        // description, or when its payee name equals the source payee, ignoring case.
        var matchingTransactions = _allTransactions
            .Where(t => t.Id != sourceTransaction.Id
                        && !t.IsTransfer && !t.IsSplit
                        && !(t.IsAmazonTransaction && t.HasAmazonOrderMatch)
                        && !(t.SelectedCategoryId != null && string.Equals(t.CategorySource, "Manual", StringComparison.OrdinalIgnoreCase))
                        && t.SelectedCategoryId != sourceTransaction.SelectedCategoryId
                        && (
                            (!string.IsNullOrWhiteSpace(payeeToMatch)
                             && (string.Equals(t.EditableDescription, payeeToMatch, StringComparison.OrdinalIgnoreCase)
                                 || string.Equals(t.Description, payeeToMatch, StringComparison.OrdinalIgnoreCase)))
                            || (!string.IsNullOrWhiteSpace(payeeNameToMatch)
                                && string.Equals(t.PayeeName, payeeNameToMatch, StringComparison.OrdinalIgnoreCase))
                        ))
            .ToList();

        if (matchingTransactions.Count == 0)
            return;

        _logger?.LogInformation("[BankingCenter] Auto-applying category to {Count} matching transactions for payee '{Payee}'",
            matchingTransactions.Count, payeeToMatch ?? payeeNameToMatch);

        foreach (var match in matchingTransactions)
        {
            try
            {
                // Detaching the callback keeps these programmatic assignments from invoking it,
                // and it is restored before the row is saved.
                var savedCallback = match.OnCategoryChanged;
                match.OnCategoryChanged = null;
                match.SelectedCategoryId = sourceTransaction.SelectedCategoryId;
                match.SelectedCategoryPath = sourceTransaction.SelectedCategoryPath;
                // Marking the row "History" rather than "Manual" keeps it eligible for later
                // auto-apply passes.
                match.CategorySource = "History";
                match.OnCategoryChanged = savedCallback;

                // Each row is saved on its own. If the save fails, the warning is logged and the
                // row keeps its new category in memory.
                await _mediator.Send(new RenlaRa.Application.Banking.Commands.UpdatePendingTransactionCategoryCommand(
                    match.Id,
                    match.SelectedCategoryId
                ));
            }
            catch (Exception ex)
            {
                _logger?.LogWarning(ex, "[BankingCenter] Failed to auto-apply category to transaction {Id}", match.Id);
            }
        }

        // The cache is invalidated and the derived counts are notified once, after the whole loop,
        // instead of once per row.
        _cacheInvalidationService?.InvalidateTransactions("AutoApplyCategory");
        OnPropertyChanged(nameof(UncategorizedCount));
        OnPropertyChanged(nameof(AssistantCount));
        OnPropertyChanged(nameof(CanFixAllUncategorized));
        OnPropertyChanged(nameof(CategorizedForReviewCount));
        OnPropertyChanged(nameof(HasCategorizedForReview));
    }
    #endregion

    #region Helper Methods for Filtering

    /// <summary>
    /// "All" means every row that is not excluded, so excluded rows show only through their own
    /// toggle.
    /// </summary>
    private static bool IsAllRow(PendingTransactionRowViewModel t) =>
        t.Status != PendingTransactionStatus.Excluded;

    private static bool IsForReviewRow(PendingTransactionRowViewModel t) =>
        t.Status == PendingTransactionStatus.ForReview;

    private static bool IsMatchedRow(PendingTransactionRowViewModel t) =>
        t.Status == PendingTransactionStatus.Matched;

    /// <summary>
    /// A row still for review that has a potential match also counts as a partial match.
    /// </summary>
    private static bool IsPartialMatchRow(PendingTransactionRowViewModel t) =>
        t.Status == PendingTransactionStatus.ForReview && t.HasPotentialMatch;

    private static bool IsExcludedRow(PendingTransactionRowViewModel t) =>
        t.Status == PendingTransactionStatus.Excluded;

    private void UpdateTransactionCounts()
    {
        // The counts overlap: a ForReview row with a potential match adds to AllCount,
        // ForReviewCount and PartialMatchCount.
        var data = ApplyNonStatusFilters(_allTransactions).ToList();
        AllCount = data.Count(IsAllRow);
        ForReviewCount = data.Count(IsForReviewRow);
        PartialMatchCount = data.Count(IsPartialMatchRow);
        MatchedCount = data.Count(IsMatchedRow);
        ExcludedCount = data.Count(IsExcludedRow);
        // Split rows are counted only when they are not excluded.
        SplitCount = data.Count(t => t.IsSplit && IsAllRow(t));

        OnPropertyChanged(nameof(UncategorizedCount));
        OnPropertyChanged(nameof(AssistantCount));
        OnPropertyChanged(nameof(CanFixAllUncategorized));
        OnPropertyChanged(nameof(HighConfidenceMatchCount));
        OnPropertyChanged(nameof(HasHighConfidenceMatches));
        OnPropertyChanged(nameof(CategorizedForReviewCount));
        OnPropertyChanged(nameof(HasCategorizedForReview));
    }

    /// <summary>
    /// Fetches payee name suggestions from the payee master data and merges them
    /// with local transaction descriptions for autocomplete.
    /// </summary>
    private async void RefreshPayeeSuggestions()
    {
        // This query is deferred, so it reads _allTransactions as it stands when the union below
        // runs, after the payee query has returned.
        var localNames = _allTransactions
            .Where(t => !string.IsNullOrWhiteSpace(t.DisplayDescription))
            .Select(t => t.DisplayDescription!)
            .Distinct(StringComparer.OrdinalIgnoreCase);

        var masterNames = Array.Empty<string>() as IEnumerable<string>;
        try
        {
            // Any failure here leaves masterNames empty, and the suggestions then come from local
            // descriptions only.
            var payees = await _mediator.Send(new RenlaRa.Application.Payees.Queries.GetMostUsedPayees.GetMostUsedPayeesQuery(5000));
            masterNames = payees.Select(p => p.Name);
        }
        catch { /* fall back to local names only */ }

        // Union removes duplicates ignoring case and keeps the first spelling seen, so local names
        // win; for example a local "Acme" and a master "ACME" give "Acme".
        PayeeSuggestions = localNames.Union(masterNames, StringComparer.OrdinalIgnoreCase)
            .OrderBy(p => p, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// Suggests only memos from rows whose display description equals the payee, ignoring case. A
    /// blank payee clears the list.
    /// </summary>
    public void RefreshMemoSuggestionsForPayee(string? payee)
    {
        if (string.IsNullOrWhiteSpace(payee))
        {
            MemoSuggestionsForCurrentPayee = Array.Empty<string>();
            return;
        }

        // The final OrderBy uses the default string comparer, unlike the payee list, which sorts
        // with an ordinal case-insensitive comparer.
        MemoSuggestionsForCurrentPayee = _allTransactions
            .Where(t => !string.IsNullOrWhiteSpace(t.Memo) &&
                        string.Equals(t.DisplayDescription, payee, StringComparison.OrdinalIgnoreCase))
            .Select(t => t.Memo!)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(m => m)
            .ToList();
    }

    /// <summary>
    /// Applies only the non-status filters (payee, category, amount, date, uncategorized, splits-only)
    /// so status toggle counts always reflect the current search criteria.
    /// </summary>
    private IEnumerable<PendingTransactionRowViewModel> ApplyNonStatusFilters(IEnumerable<PendingTransactionRowViewModel> source)
    {
        // The filters chain lazily and run only when the caller enumerates the result.
        var data = source;

        if (ShowSplitsOnly)
            data = data.Where(t => t.IsSplit);

        if (ShowUncategorizedOnly)
            data = data.Where(IsUncategorized);

        if (!string.IsNullOrWhiteSpace(PayeeSearch))
        {
            // The trimmed text is matched as a substring of four text fields. A null field never
            // matches.
            var search = PayeeSearch.Trim();
            data = data.Where(t =>
                (t.Description?.Contains(search, StringComparison.OrdinalIgnoreCase) ?? false) ||
                (t.EditableDescription?.Contains(search, StringComparison.OrdinalIgnoreCase) ?? false) ||
                (t.PayeeName?.Contains(search, StringComparison.OrdinalIgnoreCase) ?? false) ||
                (t.Memo?.Contains(search, StringComparison.OrdinalIgnoreCase) ?? false));
        }

        if (!string.IsNullOrWhiteSpace(CategorySearch))
        {
            var search = CategorySearch.Trim();
            // A split row also matches when any of its split lines has a matching category name.
            data = data.Where(t =>
                (t.SelectedCategoryPath?.Contains(search, StringComparison.OrdinalIgnoreCase) ?? false) ||
                (t.IsSplit && t.Splits.Any(s => s.CategoryName?.Contains(search, StringComparison.OrdinalIgnoreCase) ?? false)));
        }

        if (!string.IsNullOrWhiteSpace(AmountSearch))
        {
            var search = AmountSearch.Trim();
            // The sign is ignored. The magnitude is formatted with two decimals and commas are
            // removed before the substring test; for example, with comma grouping, -1234.5 becomes
            // "1234.50", so "234.5" matches and "1,234" does not.
            data = data.Where(t => Math.Abs(t.Amount).ToString("N2").Replace(",", "").Contains(search));
        }

        // Date Range filtering
        var (start, end) = GetDateRange();
        // Both bounds are inclusive and compared as dates only, because the time part of the range
        // is dropped by the conversion.
        if (start.HasValue)
        {
            var s = DateOnly.FromDateTime(start.Value);
            data = data.Where(t => t.Date >= s);
        }
        if (end.HasValue)
        {
            var e = DateOnly.FromDateTime(end.Value);
            data = data.Where(t => t.Date <= e);
        }

        return data;
    }

    private void ApplyFilter()
    {
        // Each toggle is paired with its own predicate, since && binds tighter than ||. A row
        // passes if any enabled toggle accepts it, so with ShowAll on, only ShowExcluded can add
        // further rows.
        var source = ApplyNonStatusFilters(_allTransactions).Where(t => ShowAll && IsAllRow(t) || ShowForReview && IsForReviewRow(t) || ShowMatched && IsMatchedRow(t) || ShowPartialMatch && IsPartialMatchRow(t) || ShowExcluded && IsExcludedRow(t));

        // The list is materialized once, so the totals and the sorting work on the same snapshot.
        var resultData = source.ToList();
        // Zero-amount rows fall into neither total. The totals are taken over parent rows before
        // split expansion, so split lines are not counted twice.
        FilteredDebitsTotal = resultData.Where(t => t.Amount < 0).Sum(t => t.Amount);
        FilteredCreditsTotal = resultData.Where(t => t.Amount > 0).Sum(t => t.Amount);

        var sorted = ApplySorting(resultData);

        // Expand splits into sub-rows when in category review mode or when splits are shown
        var displayRows = new List<PendingTransactionRowViewModel>();
        // When expansion is on, a split parent is replaced by one display row per split line, each
        // wired to the split-line category handler instead of the parent's.
        bool expandSplits = CategoryReviewMode || ShowSplits;
        foreach (var parent in sorted)
        {
            if (expandSplits && parent.IsSplit)
            {
                for (int i = 0; i < parent.Splits.Count; i++)
                {
                    var split = parent.Splits[i];
                    var display = PendingTransactionRowViewModel.CreateSplitLineDisplayRow(parent, i, split);
                    display.OnCategoryChanged = OnSplitLineCategoryChanged;
                    displayRows.Add(display);
                }
            }
            else
            {
                displayRows.Add(parent);
            }
        }

        Transactions.ReplaceAll(displayRows);
        // This counts display rows, so a parent with three split lines adds three here when
        // expanded.
        FilteredRecordCount = Transactions.Count;

        // The status counts are recomputed on every filter pass, so they follow any change in the
        // search fields.
        UpdateTransactionCounts();
        OnPropertyChanged(nameof(HasTransactions));
        OnPropertyChanged(nameof(ShowEmptyState));
        OnPropertyChanged(nameof(UncategorizedCount));
        OnPropertyChanged(nameof(AssistantCount));
        OnPropertyChanged(nameof(CanFixAllUncategorized));
        OnPropertyChanged(nameof(CategorizedForReviewCount));
        OnPropertyChanged(nameof(HasCategorizedForReview));
        UpdateSelectedCount();
    }
    #endregion
}
