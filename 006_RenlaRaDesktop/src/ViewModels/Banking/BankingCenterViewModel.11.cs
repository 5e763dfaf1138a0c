using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.DTOs.Banking;
using RenlaRa.Application.DTOs.Categories;
using RenlaRa.Application.DTOs;
using RenlaRa.Application.DTOs.Payees;
using RenlaRa.Application.DTOs.Transactions;
using RenlaRa.Application.Features.Account.Queries;
using RenlaRa.Application.Features.Banking.Commands;
using RenlaRa.Application.Features.Banking.Queries;
using RenlaRa.Application.Features.Categories.Commands;
using RenlaRa.Application.Features.Categories.Queries;
using RenlaRa.Application.Features.OnlineServices.Queries;
using RenlaRa.Application.Features.Payees.Queries;
using RenlaRa.Application.Features.SimpleFin.Queries;
using RenlaRa.Application.Features.Transactions.Commands;
using RenlaRa.Application.Features.Transactions.Queries;
using RenlaRa.Application.Services;
using RenlaRa.Desktop.Services.Voice;
using RenlaRa.Domain.Entities;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.Services.AI;
using RenlaRa.Desktop.Services.BankSync;
using RenlaRa.Desktop.ViewModels.BankSync;
using RenlaRa.Desktop.ViewModels.Common;
using RenlaRa.Desktop.Services.QueryContext;
using RenlaRa.Desktop.ViewModels.Navigation;
using RenlaRa.Desktop.ViewModels.Rules;
using RenlaRa.Desktop.ViewModels.Transactions;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;
using System.Threading.Channels;
using System.Linq;
using Avalonia.Threading;
using Sentry;
using static RenlaRa.Desktop.Services.BankSync.BankSyncTelemetry;

namespace RenlaRa.Desktop.ViewModels.Banking;

public partial class BankingCenterViewModel : ViewModelBase, INavigationAware, ICacheableViewModel
{
    /// <summary>
    /// Handles the mutually exclusive status toggles (All, ForReview, Matched, PartialMatch,
    /// Excluded). Turning one on clears the other four, but turning one off leaves them all off. No
    /// status is then selected, and HasAnyFilter is re-raised.
    /// </summary>
    partial void OnShowAllChanged(bool value)
    {
        // Clearing the sibling toggles below fires their own change handlers. This re-entrancy
        // guard makes them return at once, so only the outer handler raises HasAnyFilter and
        // schedules one debounced filter pass.
        if (_isUpdatingFilters)
            return;

        _isUpdatingFilters = true;
        try
        {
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
            // The flag is reset in finally so that an exception from a setter or from
            // DebounceApplyFilter can't leave every status toggle permanently ignored.
            _isUpdatingFilters = false;
        }
    }

    /// <summary>
    /// Same exclusive-toggle pattern as OnShowAllChanged. ShowForReview on clears the other four
    /// status flags under the re-entrancy guard.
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

    /// <summary>
    /// Same exclusive-toggle pattern. ShowMatched on clears All, ForReview, Excluded and
    /// PartialMatch.
    /// </summary>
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

    /// <summary>
    /// Same exclusive-toggle pattern. ShowPartialMatch on clears All, ForReview, Excluded and
    /// Matched.
    /// </summary>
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

    /// <summary>
    /// Same exclusive-toggle pattern. ShowExcluded on clears All, ForReview, Matched and
    /// PartialMatch.
    /// </summary>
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
    /// Splits-only is independent of the status group, so it does not take part in the
    /// mutual-exclusion guard.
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
            _userPreferencesService.SetPreference("BankingCenter.ShowSplits", value);
            // The returned task is not awaited. The UI is not held up for the save, and a failure
            // of the save is not observed here.
            _userPreferencesService.SaveAsync();
        }

        // HasAnyFilter is not raised here, so toggling splits changes the list without counting as
        // an active filter.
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
            // Turning sorting off returns the list to the default order rather than keeping the
            // last column sort.
            ResetToDefaultSort();
        }
    }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsAnyDialogOpen))]
    private bool _isSplitEditorDialogOpen;

    [ObservableProperty]
    private BankingSplitEditorViewModel? _splitEditorViewModel;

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
        // The ReferenceEquals check stops the ping-pong with OnSelectedDateRangePresetChanged.
        // That handler writes SelectedDateRange back only when the enum differs, so the two
        // handlers settle after one round.
        if (matching != null && !ReferenceEquals(SelectedDateRangePreset, matching))
        {
            SelectedDateRangePreset = matching;
        }

        // Custom is excluded because a custom range has no bounds until both dates are set. That
        // case is triggered from OnCustomEndDateChanged instead. Before initialization, no filter
        // runs at all.
        if (_dateRangeInitialized && value != DateRangePreset.Custom)
            DebounceApplyFilter();
    }

    partial void OnSelectedDateRangePresetChanged(DateRangePresetItem? value)
    {
        // Until the date range is initialized, ComboBox selections are ignored. This keeps startup
        // binding from pushing a preset into SelectedDateRange.
        if (!_dateRangeInitialized)
            return;

        // Ignore separator selections (shouldn't happen via ComboBox, but guard anyway)
        if (value != null && value.IsSeparator)
        {
            // Revert to last valid selection
            var lastValid = DateRangePresets.FirstOrDefault(d => !d.IsSeparator && d.Preset == SelectedDateRange);
            // If the current enum value has no non-separator item, the separator stays selected.
            if (lastValid != null)
                SelectedDateRangePreset = lastValid;
            return;
        }

        // Push value back to the underlying enum property
        if (value != null && SelectedDateRange != value.Preset)
            SelectedDateRange = value.Preset;
    }

    /// <summary>
    /// Intentionally empty. Changing only the start date never refilters, so the end date has to be
    /// set (or changed) to apply a custom range.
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
            // A custom range is applied only once both bounds exist. A start date set later than
            // an end date is not rejected here.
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
            // The selected card may be filtered out. In that case the first visible card is
            // selected, or the list is emptied when none remain, so the grid never shows rows for
            // a hidden account.
            if (AccountCards.Count > 0)
            {
                // Fire-and-forget: the handler can't await. Exceptions from SelectAccountAsync are
                // not observed here.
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

    // Hide accounts with no transactions filter
    partial void OnHideAccountsWithNoTransactionsChanged(bool value)
    {
        // Re-filter account cards
        FilterAccountCards();

        // If currently selected account is now hidden, select another account
        if (SelectedAccount != null && !AccountCards.Contains(SelectedAccount))
        {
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

    /// <summary>
    /// This also updates rows only in the current Transactions collection. Rows that appear after a
    /// later filter pass are not selected.
    /// </summary>
    partial void OnSelectAllChanged(bool value)
    {
        foreach (var transaction in Transactions)
        {
            transaction.IsSelected = value;
        }
        UpdateSelectedCount();
    }

    partial void OnInfoMessageChanged(string? value)
    {
        // Cancelling the previous timer makes a new message (or a cleared one) restart the
        // countdown. Otherwise an older timer could dismiss the newer message early.
        _infoDismissTimer?.Cancel();
        _infoDismissTimer = null;

        if (!string.IsNullOrEmpty(value))
        {
            var cts = new CancellationTokenSource();
            _infoDismissTimer = cts;
            _ = AutoDismissInfoMessageAsync(cts.Token);
        }
    }

    #region Commands

    [RelayCommand]
    private async Task SuggestCategoryAsync(PendingTransactionRowViewModel? transaction)
    {
        // A null row and an unlinked row take the same path. Both get the message, and no query is
        // sent.
        if (transaction?.LinkedTransactionId == null)
        {
            StatusMessage = "This transaction is not linked to a transaction. Use the Link action to accept.";
            return;
        }

        transaction.IsProcessing = true;
        StatusMessage = $"Getting AI suggestion for {transaction.Payee}...";

        try
        {
            var result = await _mediator.Send(new SuggestCategoryForTransactionQuery(
                transaction.LinkedTransactionId.Value));

            if (result.Suggestions.Count > 0)
            {
                var top = result.Suggestions[0];

                // Only the top suggestion is considered. It is posted without confirmation only
                // when it names an existing category with an Id; anything else is just reported to
                // the user.
                if (top.IsExistingCategory && top.CategoryId.HasValue)
                {
                    // Auto-accept existing category
                    await _mediator.Send(new PostImportedTransactionCommand(
                        transaction.Id,
                        CategoryId: top.CategoryId));

                    StatusMessage = $"AI assigned: {top.CategoryPath} (confidence: {top.Confidence})";
                    await RefreshTransactionsAsync();
                }
                else
                {
                    // New category suggestion needs user approval
                    FeedbackMessage = $"AI suggests new category: {top.CategoryPath} for {transaction.Payee}";
                    StatusMessage = "New categories must be created from the Banking Center.";
                }
            }
            else
            {
                StatusMessage = "AI couldn't determine a category for this transaction.";
            }
        }
        catch (Exception ex)
        {
            StatusMessage = $"AI suggestion failed: {ex.Message}";
        }
        finally
        {
            // IsProcessing is reset in finally so that a failed query or post can't leave the row
            // stuck in its busy state.
            transaction.IsProcessing = false;
        }
    }

    [RelayCommand(CanExecute = nameof(CanFixAllUncategorized))]
    private async Task FixAllUncategorizedAsync()
    {
        IsLoading = true;
        LoadingStatusMessage = "AI categorizing transactions...";
        StatusMessage = "Starting AI categorization of all uncategorized transactions...";

        try
        {
            var result = await _mediator.Send(new BulkCategorizeByAiCommand());

            // TotalProcessed == 0 is treated as "nothing to categorize". The list is still
            // refreshed afterwards.
            if (result.TotalProcessed == 0)
            {
                StatusMessage = "No uncategorized transactions found.";
            }
            else
            {
                StatusMessage = $"AI categorization complete: {result.AutoAssigned} auto-assigned, {result.NewCategoriesCreated} new categories, {result.Failed} failed";

                if (result.NewCategoryProposals.Count > 0)
                {
                    FeedbackMessage = $"AI proposed {result.NewCategoryProposals.Count} new categories. Check transactions for suggestions.";
                }
            }

            await RefreshTransactionsAsync();
        }
        catch (Exception ex)
        {
            StatusMessage = $"AI categorization failed: {ex.Message}";
        }
        finally
        {
            IsLoading = false;
            // Reset to the default text that LoadDataAsync also restores, so the next loading
            // overlay doesn't show the AI message.
            LoadingStatusMessage = "Loading...";
        }
    }

    /// <summary>
    /// CanExecute is not re-evaluated by any code shown here when IsLoading changes.
    /// </summary>
    private bool CanFixAllUncategorized => !IsLoading;

    #endregion

    #region AI Assistant

    [RelayCommand]
    private async Task OpenAssistantAsync()
    {
        var threadId = await _chatService.GetActiveThreadIdAsync();
        await _mediator.Publish(new OpenBankingAssistantMessage(threadId));
    }

    #endregion

    #region Return to Reconciliation

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowReturnToReconciliationBanner))]
    private Guid? _returnToReconciliationAccountId;

    [RelayCommand]
    private void ReturnToReconciliation()
    {
        if (ReturnToReconciliationAccountId == null) return;

        var accountId = ReturnToReconciliationAccountId.Value;
        // The target Id is captured and cleared before publishing, so the banner hides and a
        // second click does nothing.
        ReturnToReconciliationAccountId = null;

        // The publish tasks are not awaited. Close is published before Open, but completion order
        // is not guaranteed.
        _mediator.Publish(new CloseBankingCenterMessage());
        _mediator.Publish(new OpenReconciliationMessage(accountId));
    }

    #endregion

    #region Transaction Editor Dialog

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsAnyDialogOpen))]
    private bool _isTransactionEditorDialogOpen;

    [ObservableProperty]
    private TransactionEditorViewModel? _transactionEditorViewModel;
    #endregion

    #region SimpleFin Account Mapping Dialog

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsAnyDialogOpen))]
    private bool _isSimpleFinMappingDialogOpen;

    [ObservableProperty]
    private SimpleFinAccountMappingDialogViewModel? _simpleFinAccountMappingDialog;
    #endregion

    #region BankSync Progress Dialog

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsAnyDialogOpen))]
    private bool _isSyncProgressDialogOpen;

    [ObservableProperty]
    private SyncProgressDialogViewModel? _syncProgressDialog;
    #endregion

    #region Duplicate Review Dialog

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsAnyDialogOpen))]
    private bool _isDuplicateReviewDialogOpen;

    [ObservableProperty]
    private DuplicateReviewDialogViewModel? _duplicateReviewDialog;
    #endregion

    [ObservableProperty]
    private string _loadingStatusMessage = "Loading...";

    #region Account Cards View Mode

    [RelayCommand]
    private void SetAccountCardDisplayMode(AccountCardDisplayMode mode)
    {
        AccountCardDisplayMode = mode;
    }

    #endregion

    #region Commands

    [RelayCommand]
    private async Task RefreshAsync()
    {
        // Marks the account caches clean, then skips reloading entirely when there is no selection
        // or the selected account's transaction cache is already clean.
        _accounts.MarkClean();
        _accountActivity.MarkClean();
        if (SelectedAccount == null || _transactions.IsClean(SelectedAccount.Id))
            return;

        await LoadPendingTransactionsAsync();
    }

    [RelayCommand]
    private async Task LoadDataAsync()
    {
        // IsLoading is set before the seed wait but outside the try. A throw from
        // EnsureForStartupAsync would therefore leave IsLoading true and skip the failure
        // telemetry.
        IsLoading = true;

        await PreWarmedSeedHost.Instance.EnsureForStartupAsync(EnsureStartupSeedAsync);

        try
        {
            var longTermCache = ResolveGroupByPayee
                ? null
                : _longTermCache.GetOrCreate(
                    TransactionLongTermCacheWarmer.Key(BankingCenterResolveWindow(), AccountCards.Count),
                    createIfMissing: false);
            List<AccountSummaryDto>? accountBalances = null;
            // Accounts are refetched on the first open, when either account cache is dirty, or
            // when nothing is hydrated and no long-term cache entry exists. Otherwise the existing
            // AllAccountCards are kept.
            if (_highlightFirstOpenQuery || _accounts.IsDirty || _accountActivity.IsDirty || (!_cacheHydrated && longTermCache == null))
            {
                _highlightFirstOpenQuery = false;
                LoadingStatusMessage = "Loading accounts...";
                var accounts = await _mediator.Send(new GetAccountSummariesQuery());
                accountBalances = System.Linq.Enumerable.ToList(accounts);
                // Only accounts included in net worth get cards. accountBalances keeps the full
                // unfiltered list.
                AllAccountCards = new System.Collections.ObjectModel.ObservableCollection<AccountCardViewModel>(
                    accounts.Where(a => a.IncludedInNetWorth)
                            .Select(a => new AccountCardViewModel(a)));

                WindowState.CachedTransactionCount = await _transactions.GetActivityTransactionCountAsync();
            }

            await EnsureTransactionCacheWarmedAsync();

            LoadingStatusMessage = "Loading...";
            AccountsListHeight = DEFAULT_ACCOUNTS_HEIGHT;

            // Load custom date range from preferences
            if (_userPreferencesService != null)
            {
                var startStr = _userPreferencesService.GetPreference<string>("BankingCenter.CustomStartDate");
                var endStr = _userPreferencesService.GetPreference<string>("BankingCenter.CustomEndDate");

                // An unparsable or missing stored date becomes null, which leaves a custom range
                // inactive.
                CustomStartDate = DateTime.TryParse(startStr, out var customStart) ? customStart : null;
                CustomEndDate = DateTime.TryParse(endStr, out var customEnd) ? customEnd : null;
            }

            // Apply current filter
            FilterAccountCards();

            // WindowState is replaced here, after CachedTransactionCount was written to the
            // previous WindowState object above.
            WindowState = BankingCenterResolveWindow();

            _memCache.TryGetSource(TransactionSourceDescriptor.BankingCenter, out var bankingLongTerm);
            _longTermCache.PreSubmittedQuery ??= Mem.Wire(BankingLongTerm.WireToPreSubmittedQuery(bankingLongTerm));

            long graphTier = await EnsureGraphNonSplitCacheWarmedAsync();

            ApplyLongTermResultIfCurrentWindow(longTermCache);

            await SetActivityScalarAsync();

            // Seeding happens once per instance, and only after the graph cache tier is known.
            if (!_cacheHydrated)
            {
                SeedLongTermCache(graphTier, StartupFlatOnly.CacheSeedSnapshot(WindowState));
                _cacheHydrated = true;
            }

            // Create the default Transfers synthetic rule
            await BankingCenterLookupsBootstrapper.EnsureTransferRuleAsync(_mediator).ConfigureAwait(true);

            // The first visible card is selected after filters are applied, so hidden accounts are
            // never auto-selected.
            if (AccountCards.Count > 0)
            {
                await SelectAccountAsync(AccountCards[0]);
            }
        }
        catch (Exception ex)
        {
            PreWarmedSeedHost.Instance.MarkFailed();
            PreWarm.Record(BankingCenterTelemetry.Ready, succeeded: false, failureReason: ex.GetType().Name);
            StatusMessage = $"Error loading accounts: {ex.Message}";
        }
        finally
        {
            IsLoading = false;
            LoadingStatusMessage = "Loading...";
        }
    }

    #endregion

    #region Message Handlers

    [RelayCommand]
    private async Task ClearTransferAsync(PendingTransactionRowViewModel? transaction)
    {
        if (transaction == null)
            return;

        transaction.IsProcessing = true;
        StatusMessage = "Clearing transfer...";

        try
        {
            // The reset is sent before the origin-specific delete. An unknown origin still gets
            // the reset and the "Transfer cleared" status, with only a feedback note.
            await _mediator.Send(new ResetImportedTransactionCommand(transaction.Id));

            switch (transaction.Origin)
            {
                case TransactionOrigin.ImportedFile:
                    await _mediator.Send(new DeleteImportedTransactionCommand(transaction.Id));
                    break;
                case TransactionOrigin.BankSync:
                    await _mediator.Send(new DeleteBankSyncTransactionCommand(transaction.Id));
                    break;
                case TransactionOrigin.SimpleFin:
                    await _mediator.Send(new DeleteSimpleFinTransactionCommand(transaction.Id));
                    break;
                default:
                    FeedbackMessage = $"Unknown origin '{transaction.Origin}' for transaction '{transaction.Payee}'";
                    break;
            }

            await RefreshTransactionsAsync();
            StatusMessage = "Transfer cleared";
        }
        catch (Exception ex)
        {
            FeedbackMessage = $"Error clearing transfer: {ex.Message}";
            StatusMessage = "Clear transfer failed";
        }
        finally
        {
            transaction.IsProcessing = false;
        }
    }
    #endregion

    #region Sorting

    [RelayCommand]
    private void SortBy(string column)
    {
        // Clicking the active column flips the direction. A new column always starts Descending.
        if (SortColumn == column)
        {
            SortDirection = SortDirection == SortDirection.Ascending
                ? SortDirection.Descending
                : SortDirection.Ascending;
        }
        else
        {
            SortColumn = column;
            SortDirection = SortDirection.Descending;
        }

        ApplyCurrentSort();
    }

    [RelayCommand]
    private void ClearPayeeSearch()
    {
        PayeeSearch = string.Empty;
    }
    #endregion
}
