/*
 * Runs bulk actions on the checked rows of the transaction register: status changes (to pending,
 * reconciled, or accepted as cleared), business or personal flags, and tag apply, clear and
 * create. It also builds the option lists that feed the bulk editors. Each command filters
 * Transactions for checked rows and sends the change through _bulkCoordinator or MediatR. It then
 * edits the row view models in place, clears the selection, raises the derived count properties or
 * calls RecomputeFromCache, reports a message and invalidates the transaction cache. Failures go
 * to HandleOperationError. The option refreshers read the current check state, so they reflect
 * only the selection at the moment they run.
 */
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Tags.Commands.CreateTag;
using RenlaRa.Application.Tags.DTOs;
using RenlaRa.Application.Tags.Queries.GetAllTags;
using RenlaRa.Application.Transactions.Commands.AcceptTransactions;
using RenlaRa.Application.Transactions.Commands.BatchUpdateTransactionStatus;
using RenlaRa.Application.Transactions.Commands.UpdateTransactionSplitsBusinessType;
using RenlaRa.Application.Transactions.Commands.UpdateTransaction;
using RenlaRa.Application.Transactions.DTOs;
using RenlaRa.Domain.Transactions;
using RenlaRa.Desktop.Services;
using RenlaRa.Application.Transactions.Coordinators;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System;

namespace RenlaRa.Desktop.ViewModels.Transactions;

/// <summary>
/// ViewModel for the transaction list/register view.
/// </summary>
public partial class TransactionListViewModel : ViewModelBase, INavigationAware, ICacheableViewModel
{
    [RelayCommand]
    private async Task MarkSelectedAsPendingAsync()
    {
        // While reconciled editing is locked, checked reconciled rows are dropped here without any
        // message. Split-line display rows are excluded in both branches.
        var checkedTransactions = IsReconciledEditingUnlocked
            ? Transactions.Where(t => t.IsChecked && !t.IsSplitLineDisplay).ToList()
            : Transactions.Where(t => t.IsChecked && !t.IsSplitLineDisplay && t.Status != TransactionStatus.Reconciled).ToList();

        // Nothing is checked after filtering, so the command returns without a message.
        if (checkedTransactions.Count == 0)
        {
            return;
        }

        // Any reconciled row that survived the filter triggers a confirmation before anything is
        // sent. Cancelling leaves every row unchanged.
        var reconciledCount = checkedTransactions.Count(t => t.IsReconciled);
        var hasReconciledSelected = false;

        if (reconciledCount > 0)
        {
            var confirmed = await ShowConfirmationAsync(
                "Change Reconciled Status?",
                $"{reconciledCount} of the selected transactions are reconciled. " +
                "Changing their status to Pending may cause your bank reconciliation to no longer balance.\n\n" +
                "You are responsible for any discrepancies.",
                "Continue");

            if (!confirmed)
            {
                return;
            }

            hasReconciledSelected = true;
        }

        try
        {
            // Update reconciled ones individually through the unlock-guarded path
            if (hasReconciledSelected)
            {
                // Reconciled rows are sent one at a time with UpdateTransactionCommand and its
                // third argument set to true. Each row's local status changes only after its own
                // send returns, so an exception mid-loop leaves the earlier rows already switched.
                foreach (var transaction in checkedTransactions.Where(t => t.IsReconciled))
                {
                    var command = new UpdateTransactionCommand(transaction.Id, new UpdateTransactionRequest
                    {
                        Status = TransactionStatus.Pending
                    }, true);

                    await _mediator.Send(command);
                    transaction.Status = TransactionStatus.Pending;
                }
            }

            // Batch the non-reconciled ones
            var idsToUpdate = checkedTransactions.Where(t => !t.IsReconciled).Select(t => t.Id).ToList();
            // When every checked row is reconciled, the coordinator is not called. A result with
            // zero counts is built so the totals below still work.
            var result = idsToUpdate.Count > 0
                ? await _bulkCoordinator.BatchUpdateStatusAsync(idsToUpdate, TransactionStatus.Pending)
                : new BatchUpdateStatusResult(0, 0, Array.Empty<string>());

            // Locally only Cleared rows are switched to Pending. Rows in any other status keep
            // their displayed value whatever the coordinator did.
            foreach (var transaction in checkedTransactions.Where(t => !t.IsReconciled))
            {
                if (transaction.Status == TransactionStatus.Cleared)
                {
                    transaction.Status = TransactionStatus.Pending;
                }
            }

            ClearSelection();

            // These four properties are computed from Transactions with no backing field, so they
            // must be raised by hand after statuses change.
            OnPropertyChanged(nameof(PendingCount));
            OnPropertyChanged(nameof(HasPendingTransactions));
            OnPropertyChanged(nameof(CheckedPendingCount));
            OnPropertyChanged(nameof(HasCheckedPendingTransactions));

            // Example: 5 rows checked, 2 of them reconciled. The batch gets 3 ids, and if 1 is
            // already pending the result is 2 updated and 1 skipped, so totalUpdated is 2 + 2 = 4.
            var totalUpdated = result.UpdatedCount + reconciledCount;
            if (result.SkippedCount > 0)
            {
                ShowSuccess($"Marked {totalUpdated} transaction(s) as pending ({result.SkippedCount} skipped — already pending).");
            }
            else
            {
                ShowSuccess($"Marked {totalUpdated} transaction(s) as pending.");
            }
            LogInfo("Marked {Count} transactions as pending ({Reconciled} were reconciled), {Skipped} skipped", totalUpdated, reconciledCount, result.SkippedCount);

            // The invalidation service is optional; when it is null the step is skipped.
            _cacheInvalidationService?.InvalidateTransactions("MarkSelectedAsPending");
        }
        catch (Exception ex)
        {
            HandleOperationError(ex, "mark transactions as pending", true);
        }
    }

    [RelayCommand]
    private async Task MarkSelectedAsReconciledAsync()
    {
        // Marking as reconciled requires the unlock. Without it the command returns silently.
        if (!IsReconciledEditingUnlocked)
        {
            return;
        }

        // Only rows whose status is Cleared qualify. If none do, a warning explains the rule
        // instead of failing silently.
        var checkedTransactions = Transactions
            .Where(t => t.IsChecked && !t.IsSplitLineDisplay && t.Status == TransactionStatus.Cleared)
            .ToList();

        if (checkedTransactions.Count == 0)
        {
            ShowWarning("No cleared transactions selected. Only cleared transactions can be marked as reconciled.");
            return;
        }

        try
        {
            var ids = checkedTransactions.Select(t => t.Id).ToList();
            var result = await _bulkCoordinator.BatchUpdateStatusAsync(ids, TransactionStatus.Reconciled);

            // Every row in this list was Cleared when filtered. Each is set to Reconciled locally
            // regardless of how many the coordinator reports as skipped.
            foreach (var transaction in checkedTransactions)
            {
                if (transaction.Status == TransactionStatus.Cleared)
                {
                    transaction.Status = TransactionStatus.Reconciled;
                }
            }

            ClearSelection();

            OnPropertyChanged(nameof(PendingCount));
            OnPropertyChanged(nameof(HasPendingTransactions));
            OnPropertyChanged(nameof(CheckedPendingCount));
            OnPropertyChanged(nameof(HasCheckedPendingTransactions));

            if (result.SkippedCount > 0)
            {
                ShowSuccess($"Marked {result.UpdatedCount} transaction(s) as reconciled ({result.SkippedCount} skipped).");
            }
            else
            {
                ShowSuccess($"Marked {result.UpdatedCount} transaction(s) as reconciled.");
            }
            LogInfo("Marked {Count} transactions as reconciled, {Skipped} skipped", result.UpdatedCount, result.SkippedCount);

            _cacheInvalidationService?.InvalidateTransactions("MarkSelectedAsReconciled");
        }
        catch (Exception ex)
        {
            HandleOperationError(ex, "mark transactions as reconciled", true);
        }
    }

    // Pending transaction commands and properties
    public int PendingCount => Transactions.Count(t => t.Status == TransactionStatus.Pending);
    /// <summary>
    /// These counts rescan Transactions on every read. Unlike the bulk commands, they do not
    /// exclude split-line display rows.
    /// </summary>
    public bool HasPendingTransactions => PendingCount > 0;
    public int CheckedPendingCount => Transactions.Count(t => t.IsChecked && t.Status == TransactionStatus.Pending);
    public bool HasCheckedPendingTransactions => CheckedPendingCount > 0;

    [RelayCommand]
    private async Task AcceptSelectedAsync()
    {
        // Accept takes every checked Pending row and, unlike the other commands, does not filter
        // out split-line display rows.
        var pendingIds = Transactions
            .Where(t => t.IsChecked && t.Status == TransactionStatus.Pending)
            .Select(t => t.Id)
            .ToList();

        if (pendingIds.Count == 0)
        {
            ShowWarning("No pending transactions selected to accept.");
            return;
        }

        try
        {
            var command = new AcceptTransactionsCommand(pendingIds);
            var result = await _mediator.Send(command);

            // Update UI immediately to refresh checkboxes in the list
            foreach (var transaction in Transactions.Where(t => t.IsChecked && t.Status == TransactionStatus.Pending))
            {
                // After the await, rows are re-selected with the same predicate rather than
                // reusing pendingIds. Every row still checked and Pending is shown as Cleared.
                transaction.Status = TransactionStatus.Cleared;
            }

            ClearSelection();

            OnPropertyChanged(nameof(PendingCount));
            OnPropertyChanged(nameof(HasPendingTransactions));
            OnPropertyChanged(nameof(CheckedPendingCount));
            OnPropertyChanged(nameof(HasCheckedPendingTransactions));

            // The user sees only the accepted count. A nonzero skipped count is written only to
            // the log.
            ShowSuccess($"Accepted {result.AcceptedCount} transaction(s).");
            LogInfo("Accepted {Count} transactions", result.AcceptedCount);
            if (result.SkippedCount > 0)
                LogInfo("Skipped {Count} transactions during accept", result.SkippedCount);

            _cacheInvalidationService?.InvalidateTransactions("AcceptSelectedTransactions");
        }
        catch (Exception ex)
        {
            HandleOperationError(ex, "accept transactions", true);
        }
    }

    [RelayCommand]
    private async Task MarkSelectedAsBusinessAsync()
    {
        // Example of the split handling below: 4 rows checked with IncludeSplits on and 1 of them
        // split gives "Marked 4 transactions (including 1 with splits) as business".
        var checkedTransactions = Transactions.Where(t => t.IsChecked && !t.IsSplitLineDisplay).ToList();
        if (checkedTransactions.Count == 0) return;

        try
        {
            var ids = checkedTransactions.Select(t => t.Id).ToList();
            await _bulkCoordinator.MarkAsBusinessAsync(ids, null, 1.0m);

            // Update UI immediately
            foreach (var transaction in checkedTransactions)
            {
                // The flag is set on every checked row locally once the coordinator call returns
                // without throwing.
                transaction.IsBusiness = true;
            }

            // Handle splits if requested
            var splitCount = 0;
            // With IncludeSplits on, each split parent gets its own command that sets its split
            // lines to Business. splitCount counts parents, not lines.
            if (IncludeSplits)
            {
                foreach (var transaction in checkedTransactions.Where(t => t.IsSplit))
                {
                    splitCount++;
                    var splitCommand = new UpdateTransactionSplitsBusinessTypeCommand(
                        transaction.Id,
                        BusinessType.Business);
                    await _mediator.Send(splitCommand);
                }
            }

            ClearSelection();
            // RecomputeFromCache is called here instead of raising the individual count properties
            // as the status commands do.
            RecomputeFromCache();

            var message = splitCount > 0
                ? $"Marked {checkedTransactions.Count} transactions (including {splitCount} with splits) as business"
                : $"Marked {checkedTransactions.Count} transaction(s) as business";
            ShowSuccess(message);
            LogInfo("Marked {Count} transactions as business", checkedTransactions.Count);
            _cacheInvalidationService?.InvalidateTransactions("MarkAsBusinessBulk");
        }
        catch (Exception ex)
        {
            HandleOperationError(ex, "mark transactions as business", true);
        }
    }

    [RelayCommand]
    private async Task MarkSelectedAsPersonalAsync()
    {
        var checkedTransactions = Transactions.Where(t => t.IsChecked && !t.IsSplitLineDisplay).ToList();
        if (checkedTransactions.Count == 0) return;

        try
        {
            var ids = checkedTransactions.Select(t => t.Id).ToList();
            // This mirrors MarkSelectedAsBusinessAsync, clearing IsBusiness and sending
            // BusinessType.Personal for split lines.
            await _bulkCoordinator.MarkAsPersonalAsync(ids);

            // Update UI immediately
            foreach (var transaction in checkedTransactions)
            {
                transaction.IsBusiness = false;
            }

            // Handle splits if requested
            var splitCount = 0;
            // Only runs when IncludeSplits is on. An exception on one split parent stops the loop
            // and skips the success message.
            if (IncludeSplits)
            {
                foreach (var transaction in checkedTransactions.Where(t => t.IsSplit))
                {
                    splitCount++;
                    var splitCommand = new UpdateTransactionSplitsBusinessTypeCommand(
                        transaction.Id,
                        BusinessType.Personal);
                    await _mediator.Send(splitCommand);
                }
            }

            ClearSelection();
            RecomputeFromCache();

            var message = splitCount > 0
                ? $"Marked {checkedTransactions.Count} transactions (including {splitCount} with splits) as personal"
                : $"Marked {checkedTransactions.Count} transaction(s) as personal";
            ShowSuccess(message);
            LogInfo("Marked {Count} transactions as personal", checkedTransactions.Count);
            _cacheInvalidationService?.InvalidateTransactions("MarkAsPersonalBulk");
        }
        catch (Exception ex)
        {
            HandleOperationError(ex, "mark transactions as personal", true);
        }
    }

    /// <summary>
    /// Public method to refresh bulk category options, callable from tests.
    /// </summary>
    public void RefreshBulkCategoryOptionsPublic()
    {
        // Gives tests access to the private refresh without changing its behaviour.
        RefreshBulkCategoryOptions();
    }

    private void RefreshBulkCategoryOptions()
    {
        // Categories come only from checked, non-split-line rows with a non-empty category.
        // Distinct uses case-sensitive equality, so "Food" and "food" both appear. The list is
        // then sorted.
        var categories = Transactions
            .Where(t => t.IsChecked && !t.IsSplitLineDisplay && !string.IsNullOrEmpty(t.Category))
            .Select(t => t.Category!)
            .Distinct()
            .OrderBy(c => c)
            .ToList();

        // The existing collection is cleared and refilled rather than replaced, so anything bound
        // to it sees the change.
        BulkCategoryOptions.Clear();
        foreach (var cat in categories)
        {
            BulkCategoryOptions.Add(cat);
        }
    }

    /// <summary>
    /// Public method to refresh bulk payee options, callable from tests.
    /// </summary>
    public void RefreshBulkPayeeOptionsPublic()
    {
        RefreshBulkPayeeOptions();
    }

    private void RefreshBulkPayeeOptions()
    {
        // Built the same way as the category options, from the Payee of checked, non-split-line
        // rows.
        var payees = Transactions
            .Where(t => t.IsChecked && !t.IsSplitLineDisplay && !string.IsNullOrEmpty(t.Payee))
            .Select(t => t.Payee!)
            .Distinct()
            .OrderBy(p => p)
            .ToList();

        BulkPayeeOptions.Clear();
        foreach (var payee in payees)
        {
            BulkPayeeOptions.Add(payee);
        }
    }

    /// <summary>
    /// Public method to refresh tag options from the database, callable from tests.
    /// </summary>
    public async void RefreshBulkTagOptionsPublic()
    {
        // This method is async void, so a caller cannot await it or catch its exceptions. Every
        // failure must be handled inside this try.
        try
        {
            var allTags = await _mediator.Send(new GetAllTagsQuery(false));

            var checkedTransactions = Transactions
                .Where(t => t.IsChecked && !t.IsSplitLineDisplay)
                .ToList();

            var selectedTagNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (checkedTransactions.Count > 0)
            {
                // A tag is preselected only if every checked row carries it, matched
                // case-insensitively. Example: {Rent, Tax} intersected with {tax} keeps {Tax}.
                // With no checked rows the set stays empty and nothing is preselected.
                selectedTagNames = new HashSet<string>(
                    (checkedTransactions[0].TagNames ?? new List<string>()),
                    StringComparer.OrdinalIgnoreCase);
                for (int i = 1; i < checkedTransactions.Count; i++)
                {
                    // A row with null TagNames counts as having no tags, so a single untagged row
                    // empties the intersection.
                    selectedTagNames.IntersectWith(checkedTransactions[i].TagNames ?? new List<string>());
                }
            }

            BulkTagOptions.Clear();
            // Every known tag is offered, sorted by name. The selection state only marks the tags
            // common to the checked rows.
            foreach (var tag in allTags.OrderBy(t => t.Name))
            {
                BulkTagOptions.Add(new BulkTagOptionViewModel
                {
                    Name = tag.Name,
                    Color = tag.Color,
                    IsSelected = selectedTagNames.Contains(tag.Name)
                });
            }
        }
        catch (Exception ex)
        {
            HandleOperationError(ex, "load tag options", true);
        }
    }

    [RelayCommand]
    private async Task ApplySelectedTagsAsync()
    {
        // The tags to apply are whatever options are ticked in BulkTagOptions, including any added
        // by CreateAndApplyBulkTagAsync.
        var selectedTags = BulkTagOptions
            .Where(t => t.IsSelected)
            .Select(t => t.Name)
            .ToList();

        if (selectedTags.Count == 0)
        {
            ShowWarning("No tags selected to apply.");
            return;
        }

        var checkedTransactions = Transactions.Where(t => t.IsChecked && !t.IsSplitLineDisplay).ToList();
        if (checkedTransactions.Count == 0) return;

        try
        {
            var ids = checkedTransactions.Select(t => t.Id).ToList();
            // Each row's current tags are passed along keyed by Id, with null treated as empty. A
            // duplicate Id would make ToDictionary throw, and the catch below handles it.
            var existingTags = checkedTransactions.ToDictionary<TransactionRowViewModel, Guid, IReadOnlyList<string>>(t => t.Id, t => t.TagNames ?? new List<string>());

            var result = await _bulkCoordinator.AddTagsToSelectedAsync(ids, selectedTags, existingTags);

            // Update UI immediately
            foreach (var transaction in checkedTransactions)
            {
                var currentTags = transaction.TagNames ?? new List<string>();
                // The union is case-insensitive and keeps the existing spelling first. Example:
                // ["rent"] with ["Rent", "Tax"] gives ["rent", "Tax"].
                var updatedTags = currentTags.Union(selectedTags, StringComparer.OrdinalIgnoreCase).ToList();
                transaction.TagNames = updatedTags;
            }

            ClearSelection();
            RecomputeFromCache();

            // The message combines the number of tags chosen with the coordinator's SuccessCount,
            // not the number of rows edited locally.
            ShowSuccess($"Applied {selectedTags.Count} tag(s) to {result.SuccessCount} transaction(s).");
            LogInfo("Applied {TagCount} tags to {Count} transactions", selectedTags.Count, result.SuccessCount);
            _cacheInvalidationService?.InvalidateTransactions("BulkTagApply");
        }
        catch (Exception ex)
        {
            HandleOperationError(ex, "apply tags to selected transactions", true);
        }
    }

    [RelayCommand]
    private async Task ClearTagsForSelectedAsync()
    {
        var checkedTransactions = Transactions.Where(t => t.IsChecked && !t.IsSplitLineDisplay).ToList();
        if (checkedTransactions.Count == 0) return;

        try
        {
            var ids = checkedTransactions.Select(t => t.Id).ToList();
            var result = await _bulkCoordinator.ClearTagsForSelectedAsync(ids);

            // Update UI immediately
            foreach (var transaction in checkedTransactions)
            {
                // Each row gets a fresh empty list, not a shared instance.
                transaction.TagNames = new List<string>();
            }

            ClearSelection();
            RecomputeFromCache();

            ShowSuccess($"Cleared tags from {result.SuccessCount} transaction(s).");
            LogInfo("Cleared tags from {Count} transactions", result.SuccessCount);
            _cacheInvalidationService?.InvalidateTransactions("BulkTagClear");
        }
        catch (Exception ex)
        {
            HandleOperationError(ex, "clear tags from selected transactions", true);
        }
    }

    [RelayCommand]
    private async Task CreateAndApplyBulkTagAsync()
    {
        // Input is trimmed first, so whitespace-only text does nothing and no tag is created.
        var tagName = NewBulkTagText?.Trim();
        if (string.IsNullOrEmpty(tagName))
        {
            return;
        }

        try
        {
            var command = new CreateTagCommand(new CreateTagRequest { Name = tagName });
            // The tag is created before the option list changes. If the send throws, the list and
            // the typed text are left as they were.
            await _mediator.Send(command);

            // A case-insensitive match ticks the existing option instead of adding a duplicate. A
            // newly added option carries no Color.
            var existingTag = BulkTagOptions.FirstOrDefault(t => string.Equals(t.Name, tagName, StringComparison.OrdinalIgnoreCase));
            if (existingTag != null)
            {
                existingTag.IsSelected = true;
            }
            else
            {
                BulkTagOptions.Add(new BulkTagOptionViewModel
                {
                    Name = tagName,
                    IsSelected = true
                });
            }

            // The input is cleared only after a successful create. The tag is ticked but not
            // applied until ApplySelectedTagsAsync runs.
            NewBulkTagText = string.Empty;
        }
        catch (Exception ex)
        {
            HandleOperationError(ex, "create new tag", true);
        }
    }

    /// <summary>
    /// The button label switches to the in-progress text while IsAICategorizing is true.
    /// </summary>
    public string AICategorizeButtonText => IsAICategorizing ? "Categorizing..." : "AI Categorize";
}
