using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Common.Models;
using RenlaRa.Application.Transactions.Commands.CreateTransaction;
using RenlaRa.Application.Transactions.Commands.SwapTransactionStatuses;
using RenlaRa.Application.Transactions.Coordinators;
using RenlaRa.Application.Transactions.DTOs;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Transactions;
using RenlaRa.Desktop.Controls;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.ViewModels.Common;
using RenlaRa.Desktop.ViewModels.Banking;
using MediatR;
using Microsoft.Extensions.Logging;

namespace RenlaRa.Desktop.ViewModels.Transactions;

/// <summary>
/// ViewModel for the main transaction list screen.
/// </summary>
public partial class TransactionListViewModel : ViewModelBase, INavigationAware, ICacheableViewModel
{
    

    [RelayCommand]
    private async Task AICategorizeSelectedAsync()
    {
        // Split child rows are left out so a split parent is sent once, and only uncategorized
        // rows are sent, which keeps existing categories from being overwritten by a suggestion.
        var checkedTransactions = Transactions.Where(t => t.IsChecked && !t.IsSplitLineDisplay && t.IsUncategorized).ToList();
        if (checkedTransactions.Count == 0) return;

        try
        {
            IsAICategorizing = true;
            var ids = checkedTransactions.Select(t => t.Id).ToList();
            // Only suggestions with confidence at or above 0.7 are applied. A result below that
            // threshold comes back with WasApplied false and leaves its row unchanged.
            var result = await _bulkCoordinator.AutoCategorizeAsync(ids, applyHighConfidence: true, confidenceThreshold: 0.7m);

            // Apply results to the UI rows
            foreach (var txResult in result.Results.Where(r => r.WasApplied))
            {
                // The lookup is limited to the rows that were sent, so a result for an id outside
                // that set cannot change any row.
                var txVm = checkedTransactions.FirstOrDefault(t => t.Id == txResult.TransactionId);
                if (txVm != null && txResult.SuggestedCategoryName != null)
                {
                    // Rows are updated in place and not refetched. The cache invalidation below is
                    // what makes the next load pick up the stored category.
                    txVm.Category = txResult.SuggestedCategoryName;
                    txVm.CategoryId = txResult.SuggestedCategoryId;
                    txVm.IsAISuggested = true;
                }
            }

            // The total counts only applied results. With four rows sent and three applied, the
            // message reads "AI categorized 3 of 4".
            var categorized = result.Results.Count(r => r.WasApplied);
            if (categorized > 0)
                ShowSuccess($"AI categorized {categorized} of {checkedTransactions.Count} transaction(s).");
            else
                ShowWarning("AI could not categorize any of the selected transactions.");

            // Sorting and filtering run again because the changed category can move a row or take
            // it out of the current filter.
            ApplyFiltersAndSorting();
            _cacheInvalidationService?.InvalidateTransactions("AICategorizeBulk");
        }
        catch (Exception ex)
        {
            HandleOperationError(ex, "AI categorize selected transactions");
        }
        finally
        {
            // The flag is cleared in finally so a thrown error cannot leave the categorizing
            // indicator stuck on.
            IsAICategorizing = false;
        }
    }

    /// <summary>
    /// Determines whether exactly 2 checked transactions qualify for "Link as Transfer".
    /// Requirements: equal absolute amounts, opposite signs, not already linked.
    /// </summary>
    public bool CanLinkTransactions
    {
        get
        {
            // Exactly two non-split checked rows are needed. A third checked row, or a checked
            // split child, makes the pair ambiguous.
            var checked_ = Transactions.Where(t => t.IsChecked && !t.IsSplitLineDisplay).ToList();
            if (checked_.Count != 2) return false;

            var a = checked_[0];
            var b = checked_[1];

            // Equal absolute amounts
            if (Math.Abs(a.Amount) != Math.Abs(b.Amount)) return false;

            // Opposite signs (credit + debit)
            if (Math.Sign(a.Amount) == Math.Sign(b.Amount)) return false;

            // Not already paired together
            if (a.TransferPairId == b.Id || b.TransferPairId == a.Id) return false;

            // Must be in different accounts (cross-account operation)
            if (a.AccountId == b.AccountId) return false;

            // For example, -50.00 in checking and +50.00 in savings qualifies. Two -50.00 rows, or
            // a pair in the same account, does not.
            return true;
        }
    }

    /// <summary>
    /// Open batch edit dialog for editing common fields on selected transactions.
    /// </summary>
    [RelayCommand]
    private void OpenBatchEdit()
    {
        // Split child rows are excluded so the count shown in the dialog matches the parent
        // transactions that will be edited.
        var checkedTransactions = Transactions
            .Where(t => t.IsChecked && !t.IsSplitLineDisplay)
            .ToList();

        if (checkedTransactions.Count == 0)
            return;

        // The dialog only knows the count. Ids are read again in ApplyBatchEditAsync, so checkbox
        // changes made while the dialog is open affect which rows are edited.
        BatchEditDialogViewModel = new BatchEditDialogViewModel(checkedTransactions.Count)
        {
            OnApplied = () => ApplyBatchEditAsync(),
            OnCancelled = () => CloseBatchEdit()
        };
        IsBatchEditOpen = true;
    }

    private async Task ApplyBatchEditAsync()
    {
        // A null Result means there is nothing to apply, and the dialog is closed without calling
        // the coordinator.
        var editRequest = BatchEditDialogViewModel?.Result;
        if (editRequest == null)
        {
            CloseBatchEdit();
            return;
        }

        // The check runs again because the selection may have been cleared while the dialog was
        // open.
        var checkedTransactions = Transactions.Where(t => t.IsChecked && !t.IsSplitLineDisplay).ToList();
        if (checkedTransactions.Count == 0)
        {
            CloseBatchEdit();
            return;
        }

        try
        {
            // BatchEditDialogViewModel is known to be non-null here because Result was read from
            // it above.
            BatchEditDialogViewModel.IsApplying = true;

            var updateRequest = new UpdateTransactionRequest
            {
                Payee = editRequest.Payee,
                Memo = editRequest.Memo
            };

            var transactionIds = checkedTransactions.Select(t => t.Id).ToList();
            var result = await _bulkCoordinator.BatchEditFieldsAsync(transactionIds, updateRequest);

            // Update only successful items in-place (preserve balance)
            var failedIds = new HashSet<Guid>(result.Errors.Select(e => e.TransactionId));
            // Rows whose ids appear in result.Errors keep their old values, so the grid never
            // shows an edit that the store rejected.
            foreach (var tx in checkedTransactions.Where(t => !failedIds.Contains(t.Id)))
            {
                // A null field means "leave unchanged" and is not the same as clearing it. An
                // empty string is still written.
                if (editRequest.Payee != null)
                    tx.Payee = editRequest.Payee;

                if (editRequest.Memo != null)
                    tx.Memo = editRequest.Memo;
            }

            // The selection is cleared before the rebuild from cache so the rebuilt list starts
            // with nothing checked.
            ClearSelection();
            // The list is rebuilt from the cached MasterList with no server fetch, so running
            // balances are kept while payee and memo changes take effect.
            RecomputeFromCache();
            CloseBatchEdit();

            if (result.AllSucceeded)
            {
                ShowSuccess($"Updated {result.SuccessCount} transaction(s).");
            }
            else if (result.SuccessCount > 0)
            {
                ShowWarning($"Updated {result.SuccessCount} transaction(s), but {result.FailureCount} failed.");
            }
            else
            {
                ShowWarning($"Failed to update {result.FailureCount} transaction(s).");
            }

            _cacheInvalidationService?.InvalidateTransactions("BatchEditFields");
        }
        catch (Exception ex)
        {
            // The dialog is closed before the error is reported so it does not stay open in its
            // applying state.
            CloseBatchEdit();
            HandleOperationError(ex, "batch edit transactions");
        }
    }

    private void CloseBatchEdit()
    {
        IsBatchEditOpen = false;
        BatchEditDialogViewModel = null;
    }

    /// <summary>
    /// Determines whether exactly 2 checked transactions can have their reconciliation statuses swapped.
    /// Requirements: equal amounts, same account, dates within 7 days, and one must be QBO-imported.
    /// </summary>
    public bool CanSwapStatuses
    {
        get
        {
            // Uses the same two-row selection rule as CanLinkTransactions.
            var checked_ = Transactions.Where(t => t.IsChecked && !t.IsSplitLineDisplay).ToList();
            if (checked_.Count != 2) return false;

            var a = checked_[0];
            var b = checked_[1];

            // Same account
            if (a.AccountId != b.AccountId) return false;

            // Equal amounts
            if (a.Amount != b.Amount) return false;

            // Dates within 7 days of each other
            if (Math.Abs((a.Date - b.Date).TotalDays) > 7) return false;

            // One must be QBO-imported
            if (!IsQboImport(a) && !IsQboImport(b)) return false;

            // One must be Reconciled, the other Cleared or Uncleared
            bool aReconciled = a.Status == TransactionStatus.Reconciled;
            // Void and any other status fail both tests, so a pair that includes such a row cannot
            // be swapped.
            bool bReconciled = b.Status == TransactionStatus.Reconciled;
            bool aLower = a.Status == TransactionStatus.Cleared || a.Status == TransactionStatus.Pending;
            bool bLower = b.Status == TransactionStatus.Cleared || b.Status == TransactionStatus.Pending;

            // Exactly one row must be Reconciled. If both are Reconciled, or neither is, the
            // result is false.
            return (aReconciled && bLower) || (bReconciled && aLower);
        }
    }

    /// <summary>
    /// A row counts only if it is flagged imported and its source names QBO or QuickBooks, matched
    /// case-insensitively. A null or empty source always counts as not imported.
    /// </summary>
    private static bool IsQboImport(TransactionRowViewModel tx)
    {
        if (!tx.IsImported) return false;
        if (string.IsNullOrEmpty(tx.ImportSource)) return false;
        return tx.ImportSource.Contains("QBO", StringComparison.OrdinalIgnoreCase) ||
               tx.ImportSource.Contains("QuickBooks", StringComparison.OrdinalIgnoreCase);
    }

    [RelayCommand]
    private async Task SwapStatusesAsync()
    {
        var checked_ = Transactions.Where(t => t.IsChecked && !t.IsSplitLineDisplay).ToList();
        // This is checked again because the command can run after the selection has changed. Only
        // the count is verified here, and the server command decides whether the swap is valid.
        if (checked_.Count != 2) return;

        var txA = checked_[0];
        var txB = checked_[1];

        // Identify which is currently Reconciled and which is not
        var qboTx = txA.Status == TransactionStatus.Reconciled ? txA : txB;
        // This row is the one that will become Reconciled, as the second dialog line states.
        var oldbTx = txA.Status == TransactionStatus.Reconciled ? txB : txA;

        var confirmed = await ShowConfirmationAsync(
            "Swap Status",
            $"This will swap the statuses between these two transactions:\n\n" +
            $"  {qboTx.Payee} ({qboTx.Amount:C}) — {qboTx.Status} → {oldbTx.Status}\n" +
            $"  {oldbTx.Payee} ({oldbTx.Amount:C}) — {oldbTx.Status} → Reconciled\n\n" +
            $"After the swap you can safely delete the incorrect transaction.\n" +
            $"Continue?",
            "Swap");
        if (!confirmed)
            return;

        try
        {
            // The command gets ids in selection order. The role mapping above is used only for the
            // confirmation text.
            var result = await _mediator.Send(new SwapTransactionStatusesCommand(txA.Id, txB.Id));

            if (result.Success)
            {
                // Update UI immediately without full reload
                var tempStatus = txA.Status;
                txA.Status = txB.Status;
                txB.Status = tempStatus;

                _cacheInvalidationService?.InvalidateTransactions("SwapStatus");
                ClearSelection();
                // These are computed properties with no backing field, so the UI must be told they
                // changed after the statuses and selection change.
                OnPropertyChanged(nameof(CanSwapStatuses));
                OnPropertyChanged(nameof(CanLinkTransactions));

                ShowSuccess("Statuses swapped successfully. You can now safely delete the incorrect transaction.");
                LogInfo("Swapped statuses between transactions {IdA} and {IdB}", txA.Id, txB.Id);
            }
            else
            {
                ShowWarning(result.ErrorMessage ?? "Failed to swap statuses.");
            }
        }
        catch (Exception ex)
        {
            HandleOperationError(ex, "swap transaction statuses");
        }
    }

    /// <summary>
    /// Whether the amount column should be shown (SingleColumn mode).
    /// </summary>
    public bool ShowAmountColumn => AmountDisplayMode == AmountDisplayMode.SingleColumn;

    /// <summary>
    /// Whether the debit/credit columns should be shown (DebitCredit mode).
    /// </summary>
    public bool ShowDebitCreditColumns => AmountDisplayMode == AmountDisplayMode.DebitCredit;

    /// <summary>
    /// Whether an account filter is active (computed from filter state).
    /// </summary>
    public bool HasAccountFilter => _filterAccountId.HasValue;

    #region Sort Computed Properties

    /// <summary>
    /// With one account selected every row belongs to that account, so the Account column would
    /// repeat the same value.
    /// </summary>
    public bool ShowAccountColumn => !HasAccountFilter;

    /// <summary>
    /// Whether the current sort is the default (Date descending). Drives visibility of "Reset to Default" button.
    /// </summary>
    public bool IsDefaultSort => SortColumn == "Date" && SortAscending == !RecentFirst;

    /// <summary>
    /// Whether the current sort column is Date. Drives visibility of Balance column.
    /// </summary>
    public bool IsDateSort => SortColumn == "Date";

    /// <summary>
    /// Whether the Balance column should be shown. Only for specific account + date sort.
    /// </summary>
    public bool ShowBalanceColumn => HasAccountFilter && IsDateSort;

    #endregion

    #region Paging Properties

    /// <summary>
    /// Total number of pages based on total count and page size.
    /// </summary>
    public int TotalPages
    {
        get
        {
            // With no page size selected, the default is 1000 rows per page.
            var pageSize = FilterViewModel.SelectedPageSize?.Size ?? 1000;
            // An empty result still counts as one page, so CurrentPage 1 stays valid and paging
            // controls stay hidden.
            if (TotalCount == 0) return 1;
            // The count is rounded up. For example, 2,500 rows at 1,000 per page gives 3 pages.
            return (int)Math.Ceiling((double)TotalCount / pageSize);
        }
    }

    /// <summary>
    /// Whether there's a next page available.
    /// </summary>
    public bool CanGoNextPage => CurrentPage < TotalPages;

    /// <summary>
    /// Whether there's a previous page available.
    /// </summary>
    public bool CanGoPreviousPage => CurrentPage > 1;

    /// <summary>
    /// Display string for current page info (e.g., "Page 1 of 4").
    /// </summary>
    public string PageInfo => TotalPages > 1 ? $"Page {CurrentPage} of {TotalPages}" : string.Empty;

    /// <summary>
    /// Whether to show paging controls (more than one page).
    /// </summary>
    public bool ShowPagingControls => TotalPages > 1;

    #endregion

    #region Computed Properties

    /// <summary>
    /// Whether there are any transactions to display.
    /// </summary>
    public bool HasTransactions => Transactions.Count > 0;

    /// <summary>
    /// Whether to show the empty state (no data and not loading).
    /// </summary>
    public bool ShowEmptyState => !HasTransactions && !IsLoading;

    /// <summary>
    /// Summary text shown below toolbar (e.g., "Showing 29 of 33 transactions").
    /// </summary>
    public string SummaryText
    {
        get
        {
            // When nothing is loaded this returns before the count comparison, so it never shows
            // "Showing all 0".
            if (TotalCount == 0)
                return "No transactions";

            // VisibleCount below TotalCount means local filters or paging are hiding some rows.
            if (VisibleCount == TotalCount)
                return $"Showing all {TotalCount:N0} transactions";

            return $"Showing {VisibleCount:N0} of {TotalCount:N0} transactions";
        }
    }

    /// <summary>
    /// Number of transactions with the checkbox checked (excludes split child rows).
    /// </summary>
    public int CheckedCount => Transactions.Count(t => t.IsChecked && !t.IsSplitLineDisplay);

    /// <summary>
    /// Whether any transactions are checked/selected.
    /// Used to show/hide the batch action bar.
    /// </summary>
    public bool HasCheckedTransactions => CheckedCount > 0;

    /// <summary>
    /// Categories available for bulk operations in the ListGrid batch action bar.
    /// Populated from filter dropdown lists in InitializeAsync.
    /// </summary>
    public ObservableCollection<string> BulkCategoryOptions { get; } = [];

    /// <summary>
    /// Payees available for bulk operations in the ListGrid batch action bar.
    /// </summary>
    public ObservableCollection<string> BulkPayeeOptions { get; } = [];

    /// <summary>
    /// Tags available for bulk operations in the ListGrid batch action bar.
    /// </summary>
    public ObservableCollection<BulkTagOptionViewModel> BulkTagOptions { get; } = [];

    /// <summary>
    /// New tag name typed by user in the bulk operations bar "Create New Tag" section.
    /// </summary>
    [ObservableProperty]
    private string _newBulkTagText = string.Empty;

    #endregion

    // Full unfiltered transaction list from last server fetch
    private List<TransactionRowViewModel> _allTransactions = [];

    // Cache of accounts for lookup
    private Dictionary<Guid, string> _accountNameLookup = [];

    // Data cache manages MasterList and master query coverage
    private readonly TransactionDataCache _dataCache = new();

    // Previous page size for detecting "All" transition
    private int? _lastPageSize = 1000;  // Track last loaded page size for cache check

    // Timestamp of last successful data load (used for cache expiry)
    private DateTime _lastLoadTime = DateTime.MinValue;

    /// <summary>
    /// Determines which amount columns to display based on account type.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowAmountColumn))]
    [NotifyPropertyChangedFor(nameof(ShowDebitCreditColumns))]
    private AmountDisplayMode _amountDisplayMode = AmountDisplayMode.DebitCredit;

    /// <summary>
    /// Column header text for debit column, driven by account type.
    /// </summary>
    [ObservableProperty]
    private string _debitColumnHeader = "Charge";

    /// <summary>
    /// Column header text for credit column, driven by account type.
    /// </summary>
    [ObservableProperty]
    private string _creditColumnHeader = "Credit";

    /// <summary>
    /// Backing field for transactions collection.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<TransactionRowViewModel> _transactions = [];

    /// <summary>
    /// Collection of transactions selected by the user (for bulk operations).
    /// </summary>
    public ObservableCollection<TransactionRowViewModel> SelectedTransactions { get; } = [];

    /// <summary>
    /// Account filter dropdown options.
    /// </summary>
    public ObservableCollection<AccountFilterItem> AccountFilters { get; } = [];

    /// <summary>
    /// Currently selected account filter label.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasAccountFilter))]
    [NotifyPropertyChangedFor(nameof(ShowBalanceColumn))]
    [NotifyPropertyChangedFor(nameof(ShowAccountColumn))]
    private string _currentAccountFilter = "All Accounts";

    /// <summary>
    /// Column to sort by: "Date", "Amount", "Payee", "Category", "Memo", "Status".
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsDefaultSort))]
    [NotifyPropertyChangedFor(nameof(IsDateSort))]
    [NotifyPropertyChangedFor(nameof(ShowBalanceColumn))]
    private string _sortColumn = "Date";

    /// <summary>
    /// When sort column is Date, controls ascending vs descending.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsDefaultSort))]
    private bool _recentFirst = true;

    /// <summary>
    /// Current page number (1-based).
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(TotalPages))]
    [NotifyPropertyChangedFor(nameof(CanGoNextPage))]
    [NotifyPropertyChangedFor(nameof(CanGoPreviousPage))]
    [NotifyPropertyChangedFor(nameof(PageInfo))]
    private int _currentPage = 1;

    // Last search text for filtering (stored to re-apply after data reload)
    private string _lastSearchText = string.Empty;
    /// <summary>
    /// These are kept with _lastSearchText so every column search can be applied again after a
    /// reload.
    /// </summary>
    private string _lastPayeeSearch = string.Empty;
    private string _lastCategorySearch = string.Empty;
    private string _lastAmountSearch = string.Empty;

    // Master category list cached from filter dropdown (for inline cell editor)
    private List<CategoryItem> _cachedCategories = [];

    // Payee suggestions for auto-complete when adding transactions
    private IList<string> _payeeSuggestions = Array.Empty<string>();

    #region Constructor

    public TransactionListViewModel(
        IMediator mediator,
        INavigationService navigationService,
        IViewModeService viewModeService,
        INotificationService notificationService,
        ILogger<TransactionListViewModel> logger,
        RenlaRa.Desktop.Services.Performance.IPerformanceMetrics? perfMetrics,
        IUserPreferencesService userPreferencesService,
        IBulkTransactionCoordinator bulkCoordinator,
        IAttachmentStorageService? attachmentStorageService = null,
        IAttachmentPreviewService? attachmentPreviewService = null,
        ICacheInvalidationService? cacheInvalidationService = null,
        IDesktopSettingsService? desktopSettingsService = null,
        RenlaRa.Application.Banking.Services.ITransactionProcessorService? transactionProcessor = null,
        RenlaRa.Application.Banking.Coordinators.ICategorizationBatchCoordinator? batchCoordinator = null,
        RenlaRa.Application.Amazon.Coordinators.IAmazonMatchingCoordinator? amazonCoordinator = null,
        RenlaRa.Application.Transactions.Coordinators.ISplitTransactionCoordinator? splitCoordinator = null,
        RenlaRa.Application.AI.Interfaces.IAICategorizationService? aiCategorizationService = null,
        RenlaRa.Application.Amazon.Interfaces.IAmazonOrderMatchingService? amazonMatchingService = null,
        ILoggerFactory? loggerFactory = null,
        RenlaRa.Application.AI.Interfaces.IChatAISettingsProvider? aiSettingsProvider = null,
        IAIStatusManager? aiStatusManager = null,
        RenlaRa.Application.AI.Interfaces.IChatAIService? chatAIService = null,
        RenlaRa.Desktop.Services.Export.ITransactionExportService? transactionExportService = null)
    {
        _mediator = mediator;
        _navigationService = navigationService;
        _viewModeService = viewModeService;
        _perfMetrics = perfMetrics;
        _userPreferencesService = userPreferencesService;
        _attachmentStorageService = attachmentStorageService;
        _attachmentPreviewService = attachmentPreviewService;
        _bulkCoordinator = bulkCoordinator;
        _cacheInvalidationService = cacheInvalidationService;
        _desktopSettingsService = desktopSettingsService;
        _transactionProcessor = transactionProcessor;
        _batchCoordinator = batchCoordinator;
        _amazonCoordinator = amazonCoordinator;
        _splitCoordinator = splitCoordinator;
        _aiCategorizationService = aiCategorizationService;
        _amazonMatchingService = amazonMatchingService;
        _loggerFactory = loggerFactory;
        _aiSettingsProvider = aiSettingsProvider;
        _aiStatusManager = aiStatusManager;
        _chatAIService = chatAIService;
        _exportService = transactionExportService;
        NotificationService = notificationService;
        Logger = logger;

        // Subscribe to global AI availability changes
        IsAIAvailable = _aiStatusManager?.IsAIAvailable ?? false;
        if (_aiStatusManager != null)
        {
            _aiStatusManager.AIAvailabilityChanged += (_, _) => IsAIAvailable = _aiStatusManager.IsAIAvailable;
        }

        // Create filter VM with shared state
        var defaultPreset = desktopSettingsService?.DefaultDateRangePreset ?? DateRangePreset.Last90Days;
        // The filter VM calls back into this VM when filters change or the panel expands, so it
        // must be built after the fields those callbacks use.
        _filterViewModel = new TransactionFilterViewModel(OnFilterChanged, OnFilterExpandedChanged, defaultPreset);

        // Create quick add dropdown ViewModel
        _quickAddViewModel = new QuickAddViewModel(mediator, cacheInvalidationService);
        // The handler reloads the list so a quickly added transaction shows up without manual
        // refresh.
        _quickAddViewModel.TransactionAdded += OnQuickAddTransactionAdded;

        // Subscribe to view mode changes from sidebar
        _viewModeService.ViewModeChanged += OnViewModeChanged;
        // The handler body is empty, so preference changes do not affect this screen yet.
        _userPreferencesService.PreferencesChanged += OnPreferencesChanged;

        // Subscribe to desktop setting changes
        if (_desktopSettingsService != null)
        {
            _desktopSettingsService.SettingChanged += OnDesktopSettingChanged;
        }

        // Subscribe to cache invalidation for auto-reconcile refresh
        if (_cacheInvalidationService != null)
        {
            // Other screens raise this event after they change data, which is how this list learns
            // that it must reload.
            _cacheInvalidationService.CacheInvalidated += OnCacheInvalidated;
        }
    }

    private void OnPreferencesChanged(object? sender, PreferencesChangedEventArgs e)
    {
    }

    private void OnDesktopSettingChanged(object? sender, SettingChangedEventArgs e)
    {
        if (e.SettingName == nameof(IDesktopSettingsService.AmountDisplayMode))
        {
            if (e.NewValue is AmountDisplayMode newValue && AmountDisplayMode != newValue)
            {
                // The flag marks this change as coming from settings, so property-change logic can
                // skip writing the value back and avoid a loop.
                _isLoadingPreferences = true;
                try
                {
                    AmountDisplayMode = newValue;
                }
                finally
                {
                    _isLoadingPreferences = false;
                }
            }
        }

        if (e.SettingName == nameof(IDesktopSettingsService.CategoryDisplayMode))
        {
            // Rebuild list from raw server data (no cache transition needed)
            _dataCache.Invalidate();
            // Category display changes how rows are built, so the cached rows cannot be reused.
            // The fetch bypasses the cache and keeps the current page.
            _ = LoadTransactionsAsync(forceReload: true);
        }
    }

    private void OnCacheInvalidated(object? sender, CacheInvalidatedEventArgs e)
    {
        Logger?.LogInformation("[TransactionList] Cache invalidated. Type={CacheType}, Source={Source}",
            e.CacheType, e.Source);

        // Invalidate our data caches when transactions have changed
        if (e.CacheType == CacheType.All || e.CacheType == CacheType.Transactions)
        {
            // The list is only marked for reload here. The actual fetch happens later, so
            // invalidations on a hidden screen do not each start a load.
            _needsReload = true;
            _dataCache.Invalidate();  // Force fresh data on next load
        }

        // Refresh dropdowns when metadata changes (categories, payees)
        if (e.CacheType == CacheType.All || e.CacheType == CacheType.Categories ||
            e.CacheType == CacheType.Transactions ||  // Transaction add/update/delete
            e.CacheType == CacheType.Payees)
        {
            // QuickAdd dropdowns
            QuickAddViewModel?.RefreshDropdowns();
        }

        // Refresh payee suggestions when payees change
        if (e.CacheType == CacheType.All || e.CacheType == CacheType.Payees)
        {
            RefreshPayeeSuggestions();
        }
    }

    /// <summary>
    /// Recomputes sort + filter + row numbers from the cached MasterList.
    /// No server round-trip. Restores _allTransactions reference from cache.
    /// </summary>
    private void RecomputeFromCache()
    {
        // _allTransactions must point at the cache's MasterList so that in-place row edits and the
        // filtered view share the same objects.
        _allTransactions = _dataCache.MasterList;
        _serverTotalAmount = _dataCache.ServerTotalAmount;
        ApplyFiltersAndSorting();
    }

    /// <summary>
    /// Updates column headers based on filtered account type.
    /// Called when account filter changes.
    /// When "All Accounts" is selected (no filter), uses generic Debit/Credit headers.
    /// </summary>
    private void UpdateColumnHeaders()
    {
        // If no account filter, use generic headers for mixed account types
        if (!HasAccountFilter)
        {
            // Rows from mixed account types would give type-specific labels conflicting meanings,
            // so neutral labels are used.
            DebitColumnHeader = "Debit";
            CreditColumnHeader = "Credit";
            LogDebug("Column headers set to generic (Debit/Credit) for All Accounts view");
            return;
        }

        // Use account-specific headers when filtering by account
        var config = ColumnDisplayConfig.GetForAccountType(_filterAccountType);
        DebitColumnHeader = config.DebitHeader;
        CreditColumnHeader = config.CreditHeader;

        LogDebug("Column headers updated: {DebitHeader} / {CreditHeader} for account type: {AccountType}",
            config.DebitHeader, config.CreditHeader, _filterAccountType ?? "Unknown");
    }

    /// <summary>
    /// Handles view mode changes from sidebar (CheckingOnly / All).
    /// Refreshes transaction list immediately for instant filtering.
    /// </summary>
    private void OnViewModeChanged(object? sender, ViewModeChangedEventArgs e)
    {
        // During a load, or before any data exists, re-filtering would work on a partial or empty
        // list. The next load applies the view mode anyway.
        if (_isLoadingData || _allTransactions.Count == 0)
            return;

        // Re-filter existing transactions without server call
        // This makes the view mode toggle feel instant
        ApplyFiltersAndSorting();
    }

    /// <summary>
    /// Design-time constructor.
    /// </summary>
    public TransactionListViewModel()
    {
        // This constructor is only for the designer. The null-forgiven services make any command
        // that uses them throw at run time.
        _mediator = null!;
        _navigationService = null!;
        _bulkCoordinator = null;
        _filterViewModel = new TransactionFilterViewModel();
        _quickAddViewModel = new QuickAddViewModel();
    }

    /// <summary>
    /// Called when a transaction is added via the dropdown.
    /// </summary>
    private async void OnQuickAddTransactionAdded(object? sender, EventArgs e)
    {
        // Invalidate cache and reload to show newly added transaction
        _dataCache.Invalidate();
        // This is an async void event handler, so exceptions from the load are not caught here.
        await LoadTransactionsAsync(forceReload: true);
    }

    #endregion
}
