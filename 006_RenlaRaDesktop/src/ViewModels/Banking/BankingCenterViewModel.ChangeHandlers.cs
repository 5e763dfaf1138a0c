/*
 * Reacts to changes in the banking view's filter, search, date-range, account-visibility,
 * select-all and info-message properties. The five status toggles (All, For Review, Matched,
 * Partial Match, Excluded) act as a single choice, and the shared _isUpdatingFilters flag makes
 * the cascaded change callbacks return early. Most handlers raise HasAnyFilter and other computed
 * flags, then call DebounceApplyFilter to re-filter. The date range is held twice: as the
 * SelectedDateRange enum and as the SelectedDateRangePreset ComboBox item. Their two handlers push
 * values to each other, and equality checks stop the loop.
 */
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Services;
using RenlaRa.Domain.Entities;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.ViewModels.BankSync;
using RenlaRa.Desktop.ViewModels.Common;
using RenlaRa.Desktop.ViewModels.Transactions;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;
using System.Threading.Channels;
using System.Linq;
using Avalonia.Threading;
using Sentry;

namespace RenlaRa.Desktop.ViewModels.Banking;

public partial class BankingCenterViewModel : ViewModelBase, INavigationAware, ICacheableViewModel
{
    partial void OnShowAllChanged(bool value)
    {
        // Set while this handler clears the sibling toggles, so their own handlers return here
        // instead of recursing or re-filtering.
        if (_isUpdatingFilters)
            return;

        // Each sibling setter below fires its handler, which hits the guard. One click therefore
        // raises HasAnyFilter and calls DebounceApplyFilter once, not five times.
        _isUpdatingFilters = true;
        try
        {
            // Only switching a toggle on clears the others. Switching it off leaves every status
            // toggle false, for example unchecking ShowMatched leaves no status filter at all.
            if (value)
            {
                ShowForReview = false;
                ShowExcluded = false;
                ShowMatched = false;
                ShowPartialMatch = false;
            }
            OnPropertyChanged(nameof(HasAnyFilter));
            DebounceApplyFilter();
        }
        finally
        {
            // Reset in finally so that a throwing setter cannot leave the flag stuck, which would
            // make every later toggle change be ignored.
            _isUpdatingFilters = false;
        }
    }

    /// <summary>
    /// Same exclusive pattern as OnShowAllChanged: turning For Review on also clears ShowAll.
    /// </summary>
    partial void OnShowForReviewChanged(bool value)
    {
        if (_isUpdatingFilters)
            return;

        _isUpdatingFilters = true;
        try
        {
            if (value)
            {
                ShowAll = false;
                ShowExcluded = false;
                ShowMatched = false;
                ShowPartialMatch = false;
            }
            OnPropertyChanged(nameof(HasAnyFilter));
            DebounceApplyFilter();
        }
        finally
        {
            _isUpdatingFilters = false;
        }
    }

    partial void OnShowMatchedChanged(bool value)
    {
        if (_isUpdatingFilters)
            return;

        _isUpdatingFilters = true;
        try
        {
            if (value)
            {
                ShowAll = false;
                ShowForReview = false;
                ShowExcluded = false;
                ShowPartialMatch = false;
            }
            OnPropertyChanged(nameof(HasAnyFilter));
            DebounceApplyFilter();
        }
        finally
        {
            _isUpdatingFilters = false;
        }
    }

    partial void OnShowPartialMatchChanged(bool value)
    {
        if (_isUpdatingFilters)
            return;

        _isUpdatingFilters = true;
        try
        {
            if (value)
            {
                ShowAll = false;
                ShowForReview = false;
                ShowExcluded = false;
                ShowMatched = false;
            }
            OnPropertyChanged(nameof(HasAnyFilter));
            DebounceApplyFilter();
        }
        finally
        {
            _isUpdatingFilters = false;
        }
    }

    partial void OnShowExcludedChanged(bool value)
    {
        if (_isUpdatingFilters)
            return;

        _isUpdatingFilters = true;
        try
        {
            if (value)
            {
                ShowAll = false;
                ShowForReview = false;
                ShowMatched = false;
                ShowPartialMatch = false;
            }
            OnPropertyChanged(nameof(HasAnyFilter));
            DebounceApplyFilter();
        }
        finally
        {
            _isUpdatingFilters = false;
        }
    }

    /// <summary>
    /// Not part of the exclusive group, so it combines with whichever status toggle is on.
    /// </summary>
    partial void OnShowSplitsOnlyChanged(bool value)
    {
        OnPropertyChanged(nameof(HasAnyFilter));
        DebounceApplyFilter();
    }

    partial void OnShowSplitsChanged(bool value)
    {
        // Fire-and-forget save of preference
        if (_userPreferencesService != null)
        {
            // The preference is updated in memory first, so SaveAsync writes the new value.
            _userPreferencesService.SetPreference("BankingCenter.ShowSplits", value);
            _userPreferencesService.SaveAsync();
        }

        // Unlike the other toggles, HasAnyFilter is not raised here.
        DebounceApplyFilter();
    }

    partial void OnShowUncategorizedOnlyChanged(bool value)
    {
        OnPropertyChanged(nameof(HasAnyFilter));
        DebounceApplyFilter();
    }

    partial void OnCategoryReviewModeChanged(bool value)
    {
        OnPropertyChanged(nameof(HasAnyFilter));
        DebounceApplyFilter();
    }

    partial void OnAllowSortingChanged(bool value)
    {
        if (!value)
        {
            // Turning sorting off restores the default order. Turning it on keeps the current
            // order until a column is sorted.
            ResetToDefaultSort();
        }
    }

    // _isSplitEditorDialogOpen, _splitEditorViewModel: built from BankingCenterViewModel.cs

    partial void OnPayeeSearchChanged(string value)
    {
        OnPropertyChanged(nameof(HasPayeeSearch));
        OnPropertyChanged(nameof(HasAnyFilter));
        DebounceApplyFilter();
    }

    partial void OnCategorySearchChanged(string value)
    {
        OnPropertyChanged(nameof(HasCategorySearch));
        OnPropertyChanged(nameof(HasAnyFilter));
        DebounceApplyFilter();
    }

    partial void OnAmountSearchChanged(string value)
    {
        OnPropertyChanged(nameof(HasAmountSearch));
        OnPropertyChanged(nameof(HasAnyFilter));
        DebounceApplyFilter();
    }

    partial void OnSelectedDateRangeChanged(DateRangePreset value)
    {
        OnPropertyChanged(nameof(IsCustomDateRange));
        OnPropertyChanged(nameof(HasDateFilter));
        OnPropertyChanged(nameof(HasAnyFilter));

        // Keep preset selection in sync (ComboBox binds to SelectedDateRangePreset)
        var matching = DateRangePresets.FirstOrDefault(d => !d.IsSeparator && d.Preset == value);
        // Setting SelectedDateRangePreset fires OnSelectedDateRangePresetChanged. That handler
        // finds SelectedDateRange already equals the item's Preset and stops, so the two
        // properties do not ping-pong.
        if (matching != null && !ReferenceEquals(SelectedDateRangePreset, matching))
        {
            SelectedDateRangePreset = matching;
        }

        // Nothing is re-filtered before initialization finishes. Custom waits until both custom
        // dates exist, which OnCustomEndDateChanged checks.
        if (_dateRangeInitialized && value != DateRangePreset.Custom)
            DebounceApplyFilter();
    }

    partial void OnSelectedDateRangePresetChanged(DateRangePresetItem? value)
    {
        // During initialization, ComboBox selections are not pushed into SelectedDateRange.
        if (!_dateRangeInitialized)
            return;

        // Ignore separator selections (shouldn't happen via ComboBox, but guard anyway)
        if (value != null && value.IsSeparator)
        {
            // Revert to last valid selection
            var lastValid = DateRangePresets.FirstOrDefault(d => !d.IsSeparator && d.Preset == SelectedDateRange);
            // If no non-separator item matches the current enum, the separator selection is left
            // in place.
            if (lastValid != null)
                SelectedDateRangePreset = lastValid;
            return;
        }

        // Push value back to the underlying enum property
        if (value != null && SelectedDateRange != value.Preset)
            SelectedDateRange = value.Preset;
    }

    /// <summary>
    /// A start date alone never re-filters. Changing only the start date of an active custom range
    /// takes effect on the next end-date change or other filter change.
    /// </summary>
    partial void OnCustomStartDateChanged(DateTime? value)
    {
        // Only apply filter when both dates are set for custom range
    }

    partial void OnCustomEndDateChanged(DateTime? value)
    {
        // Only apply filter when both dates are set for custom range
        if (SelectedDateRange == DateRangePreset.Custom && value.HasValue && CustomStartDate.HasValue)
        {
            // For example, with Custom selected and a start date already set, picking an end date
            // re-filters. Clearing the end date (null) does not.
            DebounceApplyFilter();
        }
    }

    // Hide zero balance accounts filter
    partial void OnHideZeroBalanceAccountsChanged(bool value)
    {
        // Re-filter account cards
        FilterAccountCards();

        // If currently selected account is now hidden, select another account
        if (SelectedAccount != null && !AccountCards.Contains(SelectedAccount))
        {
            // The selected card was filtered out. The first remaining card replaces it.
            if (AccountCards.Count > 0)
            {
                // The task is discarded, so this handler returns before the account's transactions
                // finish loading.
                _ = SelectAccountAsync(AccountCards[0]);
            }
            else
            {
                // No accounts visible, clear selection
                SelectedAccount = null;
                // Clearing the rows keeps the grid from showing transactions of an account that is
                // no longer visible.
                Transactions.Clear();
            }
        }
    }

    // Hide accounts with no transactions filter
    partial void OnHideAccountsWithNoTransactionsChanged(bool value)
    {
        // Re-filter account cards
        FilterAccountCards();

        // If currently selected account is now hidden, select another account
        if (SelectedAccount != null && !AccountCards.Contains(SelectedAccount))
        {
            // Same fallback as the zero-balance handler: the first visible card is picked, or the
            // selection and rows are cleared.
            if (AccountCards.Count > 0)
            {
                _ = SelectAccountAsync(AccountCards[0]);
            }
            else
            {
                // No accounts visible, clear selection
                SelectedAccount = null;
                Transactions.Clear();
            }
        }
    }

    partial void OnSelectAllChanged(bool value)
    {
        // Applies the checkbox to every row in Transactions, then recounts the selection once
        // rather than per row.
        foreach (var transaction in Transactions)
        {
            transaction.IsSelected = value;
        }
        UpdateSelectedCount();
    }

    partial void OnInfoMessageChanged(string? value)
    {
        // Cancels the countdown of any earlier message, so it cannot dismiss the message just set.
        _infoDismissTimer?.Cancel();
        _infoDismissTimer = null;

        // A null or empty message starts no countdown.
        if (!string.IsNullOrEmpty(value))
        {
            var cts = new CancellationTokenSource();
            _infoDismissTimer = cts;
            // The token belongs to this message's source only, so the next message change can
            // cancel this dismissal without affecting later ones.
            _ = AutoDismissInfoMessageAsync(cts.Token);
        }
    }

    #region Commands

    // SuggestCategoryAsync, FixAllUncategorizedAsync, CanFixAllUncategorized, OpenAssistantAsync, _returnToReconciliationAccountId, ReturnToReconciliation, _isTransactionEditorDialogOpen, _transactionEditorViewModel, _isSimpleFinMappingDialogOpen, _simpleFinAccountMappingDialog, _isSyncProgressDialogOpen, _syncProgressDialog, _isDuplicateReviewDialogOpen, _duplicateReviewDialog, _loadingStatusMessage, SetAccountCardDisplayMode, RefreshAsync, LoadDataAsync, ClearTransferAsync, SortBy, ClearPayeeSearch: built from BankingCenterViewModel.cs, .Categorization.cs, .Lifecycle.cs, .TransactionRows.cs and .SortingAndAcceptAll.cs
    #endregion
}
