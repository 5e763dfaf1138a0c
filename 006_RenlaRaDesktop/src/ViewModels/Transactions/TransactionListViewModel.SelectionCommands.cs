/*
 * Adds bulk actions on the checked rows of the transaction list, and maps rows and query results
 * into PendingTransactionDto objects for the detail view and the "All Categories" pane. Each
 * command gathers the checked rows from Transactions and applies the change through
 * _bulkCoordinator or _mediator. It then updates the local row view models so the grid matches
 * without a reload, calls ClearSelection and raises the affected summary properties. Finally it
 * tags a cache invalidation with the action name. Category, payee and status commands skip
 * split-line display rows. Exceptions go to HandleOperationError instead of escaping the command.
 */
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Amazon.Queries;
using RenlaRa.Application.Banking.DTOs;
using RenlaRa.Application.Categories.Queries.SearchCategories;
using RenlaRa.Application.Common.Models;
using RenlaRa.Application.Transactions.Commands.UpdateTransaction;
using RenlaRa.Application.Transactions.DTOs;
using RenlaRa.Application.Transactions.Queries.SearchTransactions;
using RenlaRa.Domain.Transactions;
using RenlaRa.Desktop.ViewModels.Settings;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.Models;
using TransactionSplitDto = RenlaRa.Application.Banking.DTOs.TransactionSplitDto;

namespace RenlaRa.Desktop.ViewModels.Transactions;

public partial class TransactionListViewModel : ViewModelBase
{
    #region Bulk Operations

    /// <summary>
    /// Maps a TransactionRowViewModel to a minimal PendingTransactionDto for use in
    /// TransactionDetailViewModel. Only carries data the detail reads from PendingTransaction.
    /// </summary>
    private PendingTransactionDto CreatePendingTransactionDto(TransactionRowViewModel vm)
    {
        // For split lines, use the parent transaction's data for metadata
        var source = vm.IsSplitLineDisplay && vm.ParentTransaction != null
            ? vm.ParentTransaction
            : vm;

        // The bank's original payee text is preferred over the display payee, so the Amazon
        // pattern test runs against the raw name when one exists.
        var payeeName = source.PayeeOriginalName ?? source.Payee ?? "";
        
        // Check Amazon/Prime pattern for detail view display
        bool matchesAmazonPattern = AmazonPayeePattern.IsMatch(payeeName);
        
        // Identity, status, category, transfer flag and splits come from the parent when the row
        // is a split line, while account, date, amount and memo come from the row itself. For
        // example, a 30.00 split line of a 100.00 parent yields the parent's Id with Amount 30.00.
        return new PendingTransactionDto
        {
            Id = source.Id,
            AccountId = vm.AccountId, // Always use the matching row's actual account ID
            AccountName = vm.AccountName,
            Date = vm.Date,
            Amount = vm.Amount,
            PayeeName = payeeName,
            MerchantName = source.Payee,
            Status = source.Status.ToString(),
            AssignedCategoryId = source.CategoryId,
            AssignedCategoryName = source.Category,
            IsTransfer = source.IsTransfer,
            IsAmazonTransaction = matchesAmazonPattern,
            HasAmazonOrderMatch = false, // Always false for all-category view
            Memo = vm.Memo,

            Splits = source.SplitDtos?.Select(s => new TransactionSplitDto
            {
                CategoryId = s.CategoryId,
                CategoryName = s.CategoryName,
                Amount = s.Amount,
                Memo = s.Memo
            }).ToList() ?? new List<TransactionSplitDto>()
        };
    }

    /// <summary>
    /// Maps a TransactionListItemDto to PendingTransactionDto for "All Categories" pane.
    /// </summary>
    private static PendingTransactionDto MapToPendingTransactionDto(TransactionListItemDto dto, string? accountName = null)
    {
        // Same payee precedence as CreatePendingTransactionDto: original name, then display name,
        // then an empty string, which the pattern is tested against.
        var payeeName = dto.PayeeOriginalName ?? dto.PayeeDisplayName ?? "";
        
        // Check Amazon/Prime pattern for detail view display
        bool matchesAmazonPattern = AmazonPayeePattern.IsMatch(payeeName);
        
        // Unlike the row-based mapping, this one carries CategorySource. It turns the DateOnly
        // into midnight of that day, so later comparisons that convert back with
        // DateOnly.FromDateTime get the same date.
        return new PendingTransactionDto
        {
            Id = dto.Id,
            AccountId = dto.AccountId, // Actual account of this transaction
            AccountName = accountName, // Resolved from account lookup
            Date = dto.Date.ToDateTime(TimeOnly.MinValue),
            Amount = dto.Amount,
            PayeeName = payeeName,
            MerchantName = dto.PayeeDisplayName,
            Status = dto.Status,
            AssignedCategoryId = dto.CategoryId,
            AssignedCategoryName = dto.CategoryName,
            CategorySource = dto.CategorySource,
            IsTransfer = dto.IsTransfer,
            IsAmazonTransaction = matchesAmazonPattern,
            HasAmazonOrderMatch = false, // Always false for all-category view
            Memo = dto.Memo,
            Splits = dto.Splits?.Select(s => new TransactionSplitDto
            {
                CategoryId = s.CategoryId,
                CategoryName = s.CategoryName,
                Amount = s.Amount,
                Memo = s.Memo
            }).ToList() ?? new List<TransactionSplitDto>()
        };
    }

    /// <summary>
    /// Formats a category path for display based on the user's category display mode setting.
    /// </summary>
    private string? FormatCategoryPath(string? fullPath)
    {
        // Null, empty and names starting with '[' are returned unchanged, so bracketed entries are
        // never cut at a colon.
        if (string.IsNullOrEmpty(fullPath) || fullPath.StartsWith('['))
            return fullPath;

        // Without a settings service the full path is shown.
        var mode = _desktopSettingsService?.CategoryDisplayMode ?? CategoryDisplayMode.FullPath;

        // LeafOnly keeps the text after the last colon, trimmed. "Food : Groceries" becomes
        // "Groceries" and "A:B:C" becomes "C". A path without a colon, or any other mode, returns
        // the input as is.
        return mode switch
        {
            CategoryDisplayMode.LeafOnly when fullPath.Contains(':') =>
                fullPath[(fullPath.LastIndexOf(':') + 1)..].Trim(),
            _ => fullPath
        };
    }

    /// <summary>
    /// Gets uncategorized transactions across ALL accounts for the "All Categories" pane.
    /// Queries each account directly instead of using the cached _allTransactions list.
    /// </summary>
    private async Task<IReadOnlyList<(Guid AccountId, string AccountName, IReadOnlyList<PendingTransactionDto> Transactions)>> GetAllAccountsUncategorizedAsync(DateRange dateRange)
    {
        // One entry per account that still has work left; accounts whose filtered list comes out
        // empty are not added.
        var result = new List<(Guid AccountId, string AccountName, IReadOnlyList<PendingTransactionDto> Transactions)>();

        // Capture the earliest Amazon order date so Amazon-like payees that predate
        // any order can be filtered out below.
        DateOnly? earliestAmazonDate = null;
        // A failure here leaves earliestAmazonDate null, which turns off the Amazon date filter
        // below instead of aborting the scan.
        try
        {
            earliestAmazonDate = await _mediator.Send(
                new GetEarliestAmazonOrderDateQuery(), CancellationToken.None);
        }
        catch
        {
            // If the Amazon query fails, fall through with no cutoff.
            // Never fail the categorization flow because of an Amazon data-quality query.
        }

        // Get all non-archived accounts
        var allAccounts = await _mediator.Send(
            new RenlaRa.Application.Accounts.Queries.GetAllAccounts.GetAllAccountsQuery());

        // Query each account separately so an exception from one bad account
        // doesn't abort all accounts
        foreach (var account in allAccounts.Where(a => a.Status != "Archived"))
        {
            // The try sits inside the loop, so a failing account is logged and skipped while the
            // remaining accounts are still scanned.
            try
            {
                var singleAccountResult = await _mediator.Send(
                    new SearchTransactionsQuery(
                        account.Id,
                        dateRange,
                        null, null, null, null, null, null, null,
                        true,
                        null, false, false, false, false, null, null, false,
                        true,
                        1,
                        int.MaxValue));

                // Keep only transactions that still need categorization.
                var mapped = singleAccountResult.Items
                    .Select(t => MapToPendingTransactionDto(t, account.Name))
                    .Where(mapped =>
                    {
                        // Rows are first kept only if CategorizationProgressCalculator says they
                        // still need categorizing. A kept row is then dropped only when all four
                        // Amazon conditions hold. For example, with an earliest order of
                        // 2021-03-01, a categorized Amazon-like payee dated 2020-12-15 is dropped,
                        // but the same row without a category stays.
                        if (!RenlaRa.Desktop.Services.Banking.CategorizationProgressCalculator.NeedsCategorization(mapped))
                            return false;

                        // Skip Amazon-like payees that already have a category but are dated
                        // before the earliest Amazon order; they cannot be Amazon purchases.
                        if (mapped.IsAmazonTransaction
                            && mapped.AssignedCategoryId.HasValue
                            && earliestAmazonDate.HasValue
                            && DateOnly.FromDateTime(mapped.Date) < earliestAmazonDate.Value)
                        {
                            return false;
                        }

                        return true;
                    })
                    .ToList();

                // Accounts with nothing left are omitted, so the pane lists only accounts that
                // need work.
                if (mapped.Count > 0)
                {
                    result.Add((account.Id, account.Name, mapped));
                }
            }
            catch (Exception ex)
            {
                Logger?.LogWarning(ex, "Failed to load transactions for account {AccountId}", account.Id);
                // Continue to next account rather than failing the entire operation
            }
        }

        // The total is the sum of the per-account counts, so it matches what the pane will show.
        Logger?.LogInformation(
            "All Accounts scan: found {AccountCount} accounts with {TotalCount} total uncategorized transactions (DateRange={DateRange}, EarliestAmazon={EarliestAmazon})",
            result.Count,
            result.Sum(r => r.Transactions.Count),
            dateRange?.ToString() ?? "AllTime",
            earliestAmazonDate?.ToString() ?? "None");

        return result;
    }
    
    /// <summary>
    /// Deletes all checked transactions. Reconciled transactions will show a warning.
    /// </summary>
    [RelayCommand]
    private async Task DeleteSelectedTransactionsAsync()
    {
        // Split-line display rows are not excluded here, unlike the other bulk commands; their Ids
        // go to the coordinator as they are.
        var toDelete = Transactions.Where(t => t.IsChecked).ToList();
        if (toDelete.Count == 0)
            return;
        
        // This general confirmation comes first; the reconciled checks below can still stop the
        // delete after the user has said yes.
        var confirm = await ViewModelBase.ShowConfirmationAsync(
            "Delete Transactions",
            $"Are you sure you want to delete {toDelete.Count} selected transaction{(toDelete.Count == 1 ? "" : "s")}?\n\nThis action cannot be undone.",
            "Delete");
        
        if (!confirm)
            return;
        
        var hasReconciled = false;
        var reconciledCount = toDelete.Count(t => t.IsReconciled);
        if (reconciledCount > 0)
        {
            // While reconciled editing is locked, the whole delete is refused, including the
            // non-reconciled rows. The dialog is informational only and its result is ignored.
            if (!IsReconciledEditingUnlocked)
            {
                await ViewModelBase.ShowConfirmationAsync(
                    "Cannot Delete Reconciled",
                    $"{reconciledCount} of the selected transactions are reconciled and cannot be deleted.\n\nTo allow this, enable 'Unlock Reconciled Transactions' in Settings > General.",
                    "OK");
                return;
            }

            // A second confirmation is needed when reconciled rows are included. hasReconciled
            // then tells the coordinator that removing them is allowed.
            var proceed = await ViewModelBase.ShowConfirmationAsync(
                "Delete Reconciled Transactions",
                $"{reconciledCount} of the selected transactions are reconciled. Deleting them will remove them from their reconciliation session.\n\nAre you sure?",
                "Delete Anyway");
            if (!proceed) return;
            hasReconciled = true;
        }
        
        try
        {
            var ids = toDelete.Select(t => t.Id).ToList();
            // Errors in the result carry the failing TransactionId, so partial success can be
            // matched back to individual rows.
            var result = await _bulkCoordinator.DeleteSelectedAsync(ids, hasReconciled);

            // Only remove successfully deleted transactions
            var failedIds = new HashSet<Guid>(result.Errors.Select(e => e.TransactionId));
            // Example: with 5 rows selected and 1 error returned, 4 rows leave both lists and the
            // running total, and the failed row stays visible.
            var deletedTransactions = toDelete.Where(t => !failedIds.Contains(t.Id)).ToList();
            foreach (var txn in deletedTransactions)
            {
                // The server total is adjusted locally by each removed amount instead of being
                // re-queried, so TotalAmount stays consistent with the remaining rows.
                _serverTotalAmount -= txn.Amount;
                _allTransactions.Remove(txn);
                Transactions.Remove(txn);
            }
            // The counts and summary properties are raised by hand because the rows were removed
            // directly from the collections.
            TotalCount = _allTransactions.Count;
            VisibleCount = Transactions.Count;
            TotalAmount = _serverTotalAmount;
            OnPropertyChanged(nameof(SummaryText));
            OnPropertyChanged(nameof(HasTransactions));
            OnPropertyChanged(nameof(ShowEmptyState));
            OnPropertyChanged(nameof(CheckedCount));
            OnPropertyChanged(nameof(HasCheckedTransactions));
            
            ClearSelection();

            if (result.AllSucceeded)
                ShowSuccess($"Deleted {result.SuccessCount} transaction(s).");
            else if (result.SuccessCount > 0)
                ShowWarning($"Deleted {result.SuccessCount} transaction(s), but {result.FailureCount} failed.");
            else
                ShowWarning($"Failed to delete {result.FailureCount} transaction(s).");

            // Invalidation runs only after a result came back, so a thrown exception leaves the
            // cache as it was.
            _cacheInvalidationService?.InvalidateTransactions("DeleteSelectedTransactions");
        }
        catch (Exception ex)
        {
            HandleOperationError(ex, "delete transactions");
        }
    }
    
    /// <summary>
    /// Sets category for all checked transactions immediately.
    /// Reconciled transactions will be categorized without warning.
    /// </summary>
    [RelayCommand]
    private async Task SetCategoryForSelectedAsync(string? category)
    {
        // Split-line display rows are left out so that only whole transactions are categorized.
        var checkedTransactions = Transactions.Where(t => t.IsChecked && !t.IsSplitLineDisplay).ToList();
        if (checkedTransactions.Count == 0)
            return;
        
        try
        {
            Guid? categoryId = null;
            
            if (!string.IsNullOrEmpty(category))
            {
                // The category name is first resolved from a cached row that already has an id,
                // which avoids a query. The search is the fallback, using its first match.
                var lastCategoryWithId = _allTransactions
                    .FirstOrDefault(t => t.Category == category && t.CategoryId.HasValue);
                categoryId = lastCategoryWithId?.CategoryId;
                
                if (!categoryId.HasValue)
                {
                    var categories = await _mediator.Send(new SearchCategoriesQuery(category, 1));
                    categoryId = categories.FirstOrDefault()?.Id;
                }
                
                // If the name resolves nowhere, nothing is written and the checked rows keep their
                // category.
                if (!categoryId.HasValue)
                {
                    ShowWarning($"Category '{category}' not found.");
                    return;
                }
            }
            
            // Apply to database via coordinator
            var ids = checkedTransactions.Select(t => t.Id).ToList();
            
            // A null or empty category argument leaves categoryId null, which takes the clearing
            // path below; a resolved id goes through the coordinator in one bulk call.
            if (categoryId.HasValue)
            {
                await _bulkCoordinator.CategorizeSelectedAsync(ids, categoryId.Value);
            }
            else
            {
                // Clearing sends one UpdateTransactionCommand per transaction with Guid.Empty as
                // CategoryId, so N rows cost N sequential requests.
                foreach (var id in ids)
                {
                    await _mediator.Send(new UpdateTransactionCommand(id, new UpdateTransactionRequest
                    {
                        CategoryId = Guid.Empty
                    }));
                }
            }
            
            // Local rows are updated only after every database call returned. Any AI-suggested
            // flag is dropped because the category is now user-chosen.
            foreach (var txn in checkedTransactions)
            {
                txn.Category = category;
                txn.CategoryId = categoryId;
                txn.IsAISuggested = false;
            }
            
            ClearSelection();
            // RecomputeFromCache rebuilds derived view state from the updated rows instead of
            // reloading from the database.
            RecomputeFromCache();
            var catMessage = categoryId.HasValue ? $"set to '{category}'" : "cleared";
            ShowSuccess($"Category {catMessage} for {checkedTransactions.Count} transaction(s).");
            
            LogInfo("Category {Action} for {Count} transactions", catMessage, checkedTransactions.Count);
            
            _cacheInvalidationService?.InvalidateTransactions("BulkCategorySet");
        }
        catch (Exception ex)
        {
            HandleOperationError(ex, "set category for selected transactions");
        }
    }
    
    /// <summary>
    /// Sets payee for all checked transactions immediately.
    /// </summary>
    [RelayCommand]
    private async Task SetPayeeForSelectedAsync(string? payee)
    {
        // Split-line display rows are excluded, as in the category command.
        var checkedTransactions = Transactions.Where(t => t.IsChecked && !t.IsSplitLineDisplay).ToList();
        if (checkedTransactions.Count == 0)
            return;
        
        try
        {
            var ids = checkedTransactions.Select(t => t.Id).ToList();
            // The coordinator receives payee exactly as passed, including null.
            await _bulkCoordinator.SetPayeeAsync(ids, payee);

            foreach (var txn in checkedTransactions)
            {
                // A null payee shows as an empty string on the row.
                txn.Payee = payee ?? string.Empty;
            }

            ClearSelection();
            RecomputeFromCache();
            var message = !string.IsNullOrEmpty(payee) ? $"set to '{payee}'" : "cleared";
            // An empty or null payee is reported as "cleared".
            ShowSuccess($"Payee {message} for {checkedTransactions.Count} transaction(s).");            LogInfo("Payee {Action} for {Count} transactions", message, checkedTransactions.Count);
            
            _cacheInvalidationService?.InvalidateTransactions("BulkPayeeSet");
        }
        catch (Exception ex)
        {
            HandleOperationError(ex, "set payee for selected transactions");
        }
    }
    
    /// <summary>
    /// Marks all checked transactions as cleared (from Reconciled or Pending).
    /// Reconciled transactions will show a warning about bank reconciliation.
    /// </summary>
    [RelayCommand]
    private async Task MarkSelectedAsClearedAsync()
    {
        // While reconciled editing is locked, rows with Reconciled status are removed from the
        // selection here, so only unlocked sessions reach the reconciled confirmation.
        var checkedTransactions = IsReconciledEditingUnlocked
            ? Transactions.Where(t => t.IsChecked && !t.IsSplitLineDisplay).ToList()
            : Transactions.Where(t => t.IsChecked && !t.IsSplitLineDisplay
                && t.Status != TransactionStatus.Reconciled).ToList();
        
        if (checkedTransactions.Count == 0)
            return;
        
        var reconciledCount = checkedTransactions.Count(t => t.IsReconciled);
        
        // proceed is true only after the user confirmed reconciled rows; otherwise the reconciled
        // update loop below is skipped.
        var proceed = false;
        if (reconciledCount > 0)
        {
            proceed = await ViewModelBase.ShowConfirmationAsync(
                "Change Reconciled Status?",
                $"{reconciledCount} of the selected transactions are reconciled. Changing their status to Cleared may cause your bank reconciliation to no longer balance.\n\nYou are responsible for any discrepancies.",
                "Continue");
            
            if (!proceed)
                return;
        }
        
        try
        {
            if (proceed)
            {
                // Reconciled rows are updated one at a time with AllowReconciledModification set,
                // because they are excluded from the batch call.
                foreach (var transaction in checkedTransactions.Where(t => t.IsReconciled))
                {
                    await _mediator.Send(new UpdateTransactionCommand(
                        transaction.Id,
                        new UpdateTransactionRequest { Status = TransactionStatus.Cleared },
                        AllowReconciledModification: true));
                    transaction.Status = TransactionStatus.Cleared;
                }
            }
            
            // Batch update all non-reconciled at once (1 DB query instead of N)
            var idsToUpdate = checkedTransactions.Where(t => !t.IsReconciled).Select(t => t.Id).ToList();
            // When only reconciled rows were selected, an empty result with zero counts stands in,
            // so the message code below needs no special case.
            var batchResult = idsToUpdate.Count > 0
                ? await _bulkCoordinator.BatchUpdateStatusAsync(idsToUpdate, TransactionStatus.Cleared)
                : new RenlaRa.Application.Transactions.Commands.BatchUpdateTransactionStatus.BatchUpdateStatusResult(0, 0, Array.Empty<string>());
            
            // Local status of the non-reconciled rows is updated without reading the batch result;
            // the batch reports skips only as a count.
            foreach (var t in checkedTransactions.Where(t => !t.IsReconciled))
            {
                if (t.Status == TransactionStatus.Pending || t.Status == TransactionStatus.Pending)
                    t.Status = TransactionStatus.Cleared;
            }
            
            ClearSelection();
            // Only the pending-related counters are raised here, since clearing changes which rows
            // count as pending.
            OnPropertyChanged(nameof(PendingCount));
            OnPropertyChanged(nameof(HasPendingTransactions));
            OnPropertyChanged(nameof(CheckedPendingCount));
            OnPropertyChanged(nameof(HasCheckedPendingTransactions));
            // Example: 3 reconciled rows plus 5 others, of which the batch updates 4 and skips 1,
            // reports 7 marked with 1 skipped.
            var totalUpdated = batchResult.UpdatedCount + reconciledCount;
            if (batchResult.SkippedCount > 0)
            {
                ShowSuccess($"Marked {totalUpdated} transaction(s) as cleared ({batchResult.SkippedCount} skipped — already cleared).");
            }
            else
            {
                ShowSuccess($"Marked {totalUpdated} transaction(s) as cleared.");
            }
            
            LogInfo("Marked {Count} transactions as cleared ({Reconciled} were reconciled), {Skipped} skipped",
                totalUpdated, reconciledCount, batchResult.SkippedCount);
            
            // The cache is invalidated after both the reconciled updates and the batch have
            // finished.
            _cacheInvalidationService?.InvalidateTransactions("MarkSelectedAsCleared");
        }
        catch (Exception ex)
        {
            HandleOperationError(ex, "mark transactions as cleared");
        }
    }

    #endregion
}
