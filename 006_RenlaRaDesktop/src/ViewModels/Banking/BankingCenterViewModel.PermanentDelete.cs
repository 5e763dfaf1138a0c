using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Accounts.Queries;
using RenlaRa.Application.Banking.Commands;
using RenlaRa.Application.Banking.Queries;
using RenlaRa.Application.Categories.Queries;
using RenlaRa.Application.Payees.Commands;
using RenlaRa.Application.Payees.Queries;
using RenlaRa.Desktop.Controls;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.ViewModels.Common;
using RenlaRa.Desktop.ViewModels.Transactions;

namespace RenlaRa.Desktop.ViewModels.Banking;

public partial class BankingCenterViewModel : ViewModelBase, INavigationAware, ICacheableViewModel
{
    // _selectedAccount, _selectedTransaction, _showAll, _showForReview, _showMatched, _showPartialMatch, _showExcluded, _showSplitsOnly, _showSplits, _showUncategorizedOnly, _categoryReviewMode, _showMemoColumn, _sortColumn, _sortAscending, _allowSorting, _amountDisplayMode, _accountCardDisplayMode, _isAccountDetailsExpanded, _filteredRecordCount, _filteredDebitsTotal, _filteredCreditsTotal, _payeeSearch, _categorySearch, _amountSearch, _selectedDateRange, _selectedDateRangePreset, _customStartDate: built from BankingCenterViewModel.cs and BankingCenterViewModel.Lifecycle.cs (with their initial values)

    /// <summary>
    /// Permanently deletes the selected excluded transactions from the database.
    /// Only available when the Excluded view is active.
    /// </summary>
    [RelayCommand]
    private async Task PermanentDeleteSelectedAsync()
    {
        // Only rows in the current list that are ticked are taken; the snapshot is made before any
        // await so later selection changes do not alter what is deleted.
        var selected = Transactions.Where(t => t.IsSelected).ToList();
        if (selected.Count == 0)
        {
            InfoMessage = "Please select transactions to delete.";
            return;
        }

        // Nothing is sent to the mediator unless the user confirms; cancelling leaves selection
        // and data untouched.
        if (!await ShowConfirmationAsync(
                "Permanently Delete",
                $"Are you sure you want to permanently delete {selected.Count} selected transaction{(selected.Count == 1 ? "" : "s")}?\n\n" +
                "This cannot be undone — transactions will be removed from the database.",
                "Delete Forever"))
            return;

        try
        {
            var deleted = new List<PendingTransactionRowViewModel>();
            // Each transaction is deleted with its own command, one at a time, so a false result
            // for one row does not stop the rest; only rows reported as deleted are collected.
            foreach (var transaction in selected)
            {
                var success = await _mediator.Send(new PermanentDeleteExcludedTransactionCommand(transaction.Id));
                if (success)
                    deleted.Add(transaction);
            }

            // Rows whose delete returned false stay in the backing list and remain visible after
            // the refresh.
            if (deleted.Count > 0)
            {
                // A set keeps the Contains check cheap while RemoveAll scans the whole backing
                // list.
                var deletedIds = new HashSet<Guid>(deleted.Select(t => t.Id));
                _allTransactions.RemoveAll(t => deletedIds.Contains(t.Id));
            }

            // Selection is cleared and the filter re-run after removal so the visible list, counts
            // and empty-state flags are rebuilt from the reduced backing list.
            SelectAll = false;
            ApplyFilter();
            UpdateTransactionCounts();
            OnPropertyChanged(nameof(HasTransactions));
            OnPropertyChanged(nameof(ShowEmptyState));

            // The count reported is the number actually deleted, which can be lower than the
            // number selected.
            InfoMessage = $"Permanently deleted {deleted.Count} transaction{(deleted.Count == 1 ? "" : "s")}.";
        }
        catch (Exception ex)
        {
            // An exception from any send stops the loop; rows deleted before it are not removed
            // from the local list here.
            InfoMessage = $"Failed to delete selected transactions: {ex.Message}";
        }
    }

    /// <summary>
    /// Decrements the pending count on the matching account card and on the
    /// "All Accounts" aggregate card.
    /// </summary>
    private void DecrementAccountPendingCount(Guid accountId, int count = 1)
    {
        // Zero or negative counts are ignored so a card total is never raised.
        if (count <= 0) return;

        // A card whose id is the empty Guid is the aggregate card and receives every decrement;
        // the floor at zero keeps both totals from going negative, for example 2 minus 5 gives 0.
        foreach (var card in AccountCards)
        {
            if (card.AccountId == accountId)
            {
                card.PendingCount = Math.Max(0, card.PendingCount - count);
            }
            else if (card.AccountId == Guid.Empty)
            {
                // "All Accounts" aggregate card
                card.PendingCount = Math.Max(0, card.PendingCount - count);
            }
        }
    }
}
