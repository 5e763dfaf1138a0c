/*
 * Runs the banking center's lifecycle: setup, navigation, cache and settings reactions, and the
 * main data load. The constructor stores injected services, reads the ShowSplits preference,
 * builds the date-range presets and subscribes to AI status, cache invalidation and setting change
 * events. Cache invalidation only raises _needsReload; that flag is consumed when the view is
 * navigated to or restored from cache. OnNavigatedTo records a pending account and reconciliation
 * return target, then starts LoadDataAsync, which loads account cards and lookups before choosing
 * an account. FilterAccountCards rebuilds the visible sidebar from _allAccountCards, and
 * LoadCategoriesAsync fills the category, transfer-account and tag lookups.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Amazon.Coordinators;
using RenlaRa.Application.Amazon.Interfaces;
using RenlaRa.Application.Banking.Coordinators;
using RenlaRa.Application.Banking.Interfaces;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Application.Banking.Commands;
using RenlaRa.Application.Banking.Queries;
using RenlaRa.Application.Banking.Services;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Transactions.Coordinators;
using RenlaRa.Desktop.Collections;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.Services.Export;
using RenlaRa.Desktop.Services.Transactions;
using RenlaRa.Desktop.ViewModels.Accounts;
using RenlaRa.Desktop.ViewModels.BankSync;
using RenlaRa.Desktop.ViewModels.Categories;
using RenlaRa.Desktop.ViewModels.Common;
using RenlaRa.Desktop.ViewModels.Dialogs;
using RenlaRa.Desktop.ViewModels.Reconciliation;
using RenlaRa.Desktop.ViewModels.Transactions;
using RenlaRa.Domain.Banking;
using RenlaRa.Domain.Categorization;
using System.Linq;

using RenlaRa.Application.AI.Models;
using RenlaRa.Application.AI.Services;
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Application.Accounts.Queries.GetAllAccounts;
using RenlaRa.Application.Categories.Commands.CreateCategory;
using RenlaRa.Application.Categories.Commands.MergeCategories;
using RenlaRa.Application.Categories.Commands.UpdateCategory;
using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Application.Banking.DTOs;
using RenlaRa.Application.Categories.Queries.GetAllCategories;
using RenlaRa.Application.Tags.DTOs;
using RenlaRa.Application.Tags.Queries.GetAllTags;
using RenlaRa.Application.Tags.Commands.CreateTag;
using RenlaRa.Application.Tags.Commands.UpdateTag;
using RenlaRa.Application.Tags.Commands.DeleteTag;
using RenlaRa.Application.Transactions.Commands;
using RenlaRa.Application.Transactions.DTOs;
using RenlaRa.Application.Transactions.Queries;
using TransactionType = RenlaRa.Domain.Transactions.BusinessType;

namespace RenlaRa.Desktop.ViewModels.Banking
{
    /// <summary>
    /// ViewModel for Banking Center view - Transaction Hub with sidebar and transaction list
    /// </summary>
    public partial class BankingCenterViewModel : ViewModelBase, INavigationAware, ICacheableViewModel
    {
        /// <summary>
        /// Account id requested by navigation. LoadDataAsync reads it once and clears it whether or
        /// not a matching card exists, but leaves it set when no account cards were loaded.
        /// </summary>
        private Guid? _pendingAccountSelection;

        // All accounts (unfiltered) - kept for re-filtering when toggle changes
        private List<PendingTransactionRowViewModel> _allTransactions = new();
        /// <summary>
        /// Full card list that FilterAccountCards reads from, so toggling a hide option can restore
        /// cards without querying again.
        /// </summary>
        private List<BankAccountCardViewModel> _allAccountCards = new();

        // Sidebar properties
        public ObservableCollection<BankAccountCardViewModel> AccountCards { get; } = new();

        public BatchObservableCollection<PendingTransactionRowViewModel> Transactions { get; } = new();

        /// <summary>
        /// Set to true by OnNavigatedTo when the navigation parameters carry ShowAll = true; it is
        /// never set to false there.
        /// </summary>
        [ObservableProperty]
        private bool _showAll = true;

        [ObservableProperty]
        private bool _showMemoColumn = true;

        [ObservableProperty]
        private string _sortColumn = "Date";

        /// <summary>
        /// Any change, whether from OnSettingChanged or from LoadDataAsync re-reading settings,
        /// also raises ShowAmountColumn and ShowSpentReceivedColumns so the column visibility
        /// bindings re-evaluate.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ShowAmountColumn), nameof(ShowSpentReceivedColumns))]
        private AmountDisplayMode _amountDisplayMode = AmountDisplayMode.DebitCredit;

        [ObservableProperty]
        private bool _isAccountDetailsExpanded = true;

        /// <summary>
        /// Current payee search text for live categorization toggle
        /// </summary>
        [ObservableProperty]
        private string _payeeSearch = string.Empty;

        /// <summary>
        /// Current category search text for live categorization toggle
        /// </summary>
        [ObservableProperty]
        private string _categorySearch = string.Empty;

        [ObservableProperty]
        private string _amountSearch = string.Empty;
            
        /// <summary>
        /// Caching is requested only while the general dialog flag or the sync progress dialog is
        /// open.
        /// </summary>
        public bool ShouldCache => IsAnyDialogOpen || IsSyncProgressDialogOpen;

        /// <summary>
        /// Raising change notifications for the dialog properties makes a rebound view pick up the
        /// current dialog state. When an invalidation arrived while cached, the flag and both dirty
        /// markers are cleared before a reload is started.
        /// </summary>
        public void OnRestoredFromCache()
        {
            // Force verify bindings after cache restore
            OnPropertyChanged(nameof(IsAnyDialogOpen));
            OnPropertyChanged(nameof(IsSyncProgressDialogOpen));
            OnPropertyChanged(nameof(SyncProgressDialog));

            if (_needsReload)
            {
                _logger?.LogInformation("[BankingCenter] OnRestoredFromCache: Reloading due to cache invalidation");
                _needsReload = false;
                _cacheInvalidationService?.ClearDirty(CacheType.Accounts);
                _cacheInvalidationService?.ClearDirty(CacheType.Transactions);
                // Not awaited; LoadDataAsync catches its own exceptions and reports them through
                // SetError.
                _ = LoadDataAsync();
            }
        }

        // Payee suggestions from history (used by PayeeAutoCompleteBox)
        private IList<string> _payeeSuggestions = Array.Empty<string>();

        // Memo suggestions filtered by currently selected payee from history
        private IList<string> _memoSuggestionsForCurrentPayee = Array.Empty<string>();

        // Available categories for editable dropdown
        public ObservableCollection<CategoryLookupItem> Categories { get; } = new();

        // Category display paths for lookup (e.g., "Expenses:Food:Restaurants")
        public ObservableCollection<string> CategoryPaths { get; } = new();

        // Available tags for inline editor
        public ObservableCollection<string> AvailableTags { get; } = new();

        /// <summary>
        /// Every value of the enum aliased here as TransactionType, taken once for the type
        /// dropdown.
        /// </summary>
        public TransactionType[] TransactionTypes { get; } = Enum.GetValues<TransactionType>();

        /// <summary>
        /// Placeholder until RefreshLastSyncTextFromSettings runs on each navigation.
        /// </summary>
        [ObservableProperty]
        private string _lastSyncText = "Last sync: Never";

        [ObservableProperty]
        private string _importDialogMessage = "Import from File feature coming soon!";

        [ObservableProperty]
        private string _loadingStatusMessage = "Loading...";

        /// <summary>
        /// Date range preset for filtering transactions
        /// </summary>
        [ObservableProperty]
        private DateRangePreset _selectedDateRange = DateRangePreset.AllTime;

        /// <summary>
        /// Available date range presets for the dropdown (with separators for visual grouping)
        /// </summary>
        public ObservableCollection<DateRangePresetItem> DateRangePresets { get; } = new();

        /// <summary>
        /// Only the mediator, navigation service, card manager and pending list coordinator are
        /// required; every other dependency defaults to null and is null-checked where used.
        /// </summary>
        public BankingCenterViewModel(
            IMediator mediator,
            INavigationService navigationService,
            IAccountCardManager accountCardManager,
            IPendingTransactionListCoordinator pendingListCoordinator,
            IBankSyncService? bankSyncService = null,
            IBankConnectionFactory? bankConnectionFactory = null,
            IScopedMediator? scopedMediator = null,
            ISimpleFinSyncService? simpleFinSyncService = null,
            ITransactionProcessorService? transactionProcessor = null,
            IAICategorizationService? aiCategorizationService = null,
            IAmazonOrderMatchingService? amazonMatchingService = null,
            IDesktopSettingsService? settingsService = null,
            IApiKeyEncryptionService? encryptionService = null,
            ILogger<BankingCenterViewModel>? logger = null,
            ILoggerFactory? loggerFactory = null,
            ICategorizationBatchCoordinator? batchCoordinator = null,
            IAmazonMatchingCoordinator? amazonCoordinator = null,
            ISplitTransactionCoordinator? splitCoordinator = null,
            ICacheInvalidationService? cacheInvalidationService = null,
            ICategorizationCache? categorizationCache = null,
            IChatAISettingsProvider? aiSettingsProvider = null,
            IAIStatusManager? aiStatusManager = null,
            IChatAIService? chatAIService = null,
            INotificationService? notificationService = null,
            IUserPreferencesService? userPreferencesService = null,
            ITransactionExportService? exportService = null)
        {
            _mediator = mediator;
            _navigationService = navigationService;
            _bankSyncService = bankSyncService;
            _bankConnectionFactory = bankConnectionFactory;
            _scopedMediator = scopedMediator;
            _simpleFinSyncService = simpleFinSyncService;
            _transactionProcessor = transactionProcessor;
            _aiCategorizationService = aiCategorizationService;
            _amazonMatchingService = amazonMatchingService;
            _settingsService = settingsService;
            _encryptionService = encryptionService;
            _logger = logger;
            _loggerFactory = loggerFactory;
            _batchCoordinator = batchCoordinator;
            _amazonCoordinator = amazonCoordinator;
            _splitCoordinator = splitCoordinator;
            _accountCardManager = accountCardManager;
            _pendingListCoordinator = pendingListCoordinator;
            _cacheInvalidationService = cacheInvalidationService;
            _categorizationCache = categorizationCache;
            _aiSettingsProvider = aiSettingsProvider;
            _aiStatusManager = aiStatusManager;
            _chatAIService = chatAIService;
            _notificationService = notificationService;
            _userPreferencesService = userPreferencesService;
            _exportService = exportService;
            
            // Load persisted preferences
            if (_userPreferencesService != null)
            {
                // Written to the field rather than a property, with false passed as the fallback
                // when the preference is missing.
                _showSplits = _userPreferencesService.GetPreference("BankingCenter.ShowSplits", false);
            }
            
            // Takes the current AI status now, and the handler below keeps IsAIAvailable in step
            // with later changes.
            IsAIAvailable = _aiStatusManager?.IsAIAvailable ?? false;
            if (_aiStatusManager != null)
            {
                _aiStatusManager.AIAvailabilityChanged += (_, _) =>
                {
                    IsAIAvailable = _aiStatusManager.IsAIAvailable;
                };
            }

            // Initialize date range presets with separators
            var groupedPresets = DateRangePresetExtensions.BuildGroupedPresets();
            // The grouped list mixes real presets with separator entries used only for visual
            // grouping.
            foreach (var preset in groupedPresets)
            {
                DateRangePresets.Add(preset);
            }

            // Default to All Time
            SelectedDateRangePreset = DateRangePresets.First(d => !d.IsSeparator && d.Preset == DateRangePreset.AllTime);

            if (_cacheInvalidationService != null)
            {
                // The handler only records that a reload is needed; the actual reload is deferred
                // to navigation or cache restore.
                _cacheInvalidationService.CacheInvalidated += OnCacheInvalidated;
            }

            if (_settingsService != null)
            {
                _settingsService.SettingChanged += OnSettingChanged;
            }

            // Refresh empty-state flags when loading or error state changes
            PropertyChanged += (_, e) =>
            {
                // ShowEmptyState and ShowNoAccountsState depend on loading and error state, so
                // they are raised again whenever IsLoading, ErrorMessage or HasError change.
                if (e.PropertyName is nameof(IsLoading) or nameof(ErrorMessage) or nameof(HasError))
                {
                    OnPropertyChanged(nameof(ShowEmptyState));
                    OnPropertyChanged(nameof(ShowNoAccountsState));
                }
            };
        }

        /// <summary>
        /// Reacts to four settings. The two display modes are copied only when they differ from the
        /// current value. A category display mode change reloads both lookups and the current
        /// transaction list. The migration setting only re-raises CanShowQboMigration.
        /// </summary>
        private void OnSettingChanged(object? sender, SettingChangedEventArgs e)
        {
            if (e.SettingName == nameof(IDesktopSettingsService.AmountDisplayMode) && e.NewValue is AmountDisplayMode mode)
            {
                if (AmountDisplayMode != mode)
                {
                    AmountDisplayMode = mode;
                }
            }
            
            if (e.SettingName == nameof(IDesktopSettingsService.AccountCardDisplayMode) && e.NewValue is AccountCardDisplayMode cardMode)
            {
                if (AccountCardDisplayMode != cardMode)
                {
                    AccountCardDisplayMode = cardMode;
                }
            }

            if (e.SettingName == nameof(IDesktopSettingsService.CategoryDisplayMode))
            {
                _ = LoadCategoriesAsync();
                // Both reloads start without awaiting, so they run concurrently. The All Accounts
                // card has AccountId Guid.Empty and maps to null, as does having no selection. A
                // real account passes its own id.
                _ = LoadTransactionsForAccountAsync(SelectedAccount == null || SelectedAccount.AccountId == Guid.Empty ? null : SelectedAccount.AccountId);
            }
            
            if (e.SettingName == nameof(IDesktopSettingsService.ShowQboMigrationOption))
            {
                OnPropertyChanged(nameof(CanShowQboMigration));
            }
        }

        /// <summary>
        /// Handle cache invalidation events from other ViewModels
        /// </summary>
        private void OnCacheInvalidated(object? sender, CacheInvalidatedEventArgs e)
        {
            _logger?.LogInformation(
                "[BankingCenter] Cache invalidated. Type={CacheType}, Source={Source}",
                e.CacheType, e.Source);

            // If accounts, transactions or all caches are invalidated, mark for reload
            if (e.CacheType == CacheType.All || e.CacheType == CacheType.Accounts || e.CacheType == CacheType.Transactions)
            {
                // Accounts, transactions and All invalidations share this flag; nothing is
                // reloaded inside the handler itself.
                _needsReload = true;
            }

            // If categories were invalidated, clear the AI categorization cache
            if (e.CacheType == CacheType.All || e.CacheType == CacheType.Categories)
            {
                // A category change, or a full invalidation, empties the AI categorization cache
                // at once instead of waiting for a reload.
                _categorizationCache?.Invalidate();
            }
        }

        /// <summary>
        /// Called when navigating to this view
        /// </summary>
        public void OnNavigatedTo(object? parameter)
        {
            // Check if navigating with a specific account ID
            // Handle both direct Guid and Dictionary<string, object> formats
            if (parameter is Guid accountId)
            {
                // The bare Guid form never carries a return target, so any earlier reconciliation
                // return is dropped.
                _pendingAccountSelection = accountId;
                ReturnToReconciliationAccountId = null;
            }
            else if (parameter is Dictionary<string, object> dict)
            {
                // The dictionary form needs AccountId to be a boxed Guid;
                // ReturnToReconciliationAccountId is optional, and ShowAll counts only when it is
                // boxed true.
                if (dict.TryGetValue("AccountId", out var accId) && accId is Guid accGuid)
                {
                    _pendingAccountSelection = accGuid;
                    if (dict.TryGetValue("ReturnToReconciliationAccountId", out var retId) && retId is Guid retGuid)
                        ReturnToReconciliationAccountId = retGuid;
                    else
                        ReturnToReconciliationAccountId = null;

                    // Auto-navigate from Reconciliation Center: switch to All Accounts
                    if (dict.TryGetValue("ShowAll", out var showAllVal) && showAllVal is true)
                    {
                        // A false or missing ShowAll leaves the current toggle unchanged.
                        ShowAll = true;
                    }
                }
                else
                {
                    // A dictionary without a Guid AccountId clears both targets, and its ShowAll
                    // entry is ignored.
                    _pendingAccountSelection = null;
                    ReturnToReconciliationAccountId = null;
                }
            }
            else
            {
                // Covers null and any other parameter type.
                _pendingAccountSelection = null;
                ReturnToReconciliationAccountId = null;
            }

            // Clear dirty flags if cache was invalidated (data is reloaded below)
            if (_needsReload)
            {
                _logger?.LogInformation("[BankingCenter] Reloading due to cache invalidation");
                // Only clears the flag here, because LoadDataAsync runs below on every navigation
                // regardless.
                _needsReload = false;
                _cacheInvalidationService?.ClearDirty(CacheType.Accounts);
                _cacheInvalidationService?.ClearDirty(CacheType.Transactions);
            }

            // Re-evaluated on each arrival so the migration option reflects current state.
            OnPropertyChanged(nameof(CanShowQboMigration));

            // Always refresh last sync text from settings (may have changed on FI page)
            RefreshLastSyncTextFromSettings();

            // Fire-and-forget; errors surface through SetError inside LoadDataAsync.
            _ = LoadDataAsync();
        }

        /// <summary>
        /// Reads the last sync timestamp from desktop settings and updates the display text.
        /// </summary>
        private void RefreshLastSyncTextFromSettings()
        {
            // The property pattern matches only a non-null value, so a missing timestamp falls
            // through to "Never".
            if (_settingsService?.SimpleFinLastSync is { } lastSync)
            {
                // A UTC timestamp is converted to local time; Local or Unspecified kinds are shown
                // as stored.
                var localTime = lastSync.Kind == DateTimeKind.Utc ? lastSync.ToLocalTime() : lastSync;
                // The "g" format is the current culture's short date with short time.
                LastSyncText = $"Last sync: {localTime:g}";
            }
            else
            {
                LastSyncText = "Last sync: Never";
            }
        }

        /// <summary>
        /// Called when navigating away from this view
        /// </summary>
        public void OnNavigatedFrom()
        {
            // Stop the debounce timer to prevent leaks
            _searchDebounceTimer?.Dispose();
            // Nulling the field after disposal means a second call skips Dispose, and any later
            // use through a null check sees no timer.
            _searchDebounceTimer = null;
        }

        /// <summary>
        /// Return to Reconciliation Center with advanced mode expanded for the account.
        /// </summary>
        [RelayCommand]
        private void ReturnToReconciliation()
        {
            // Does nothing unless navigation supplied a return target.
            if (ReturnToReconciliationAccountId == null) return;

            var accId = ReturnToReconciliationAccountId.Value;
            // The target is consumed before navigating, so it applies to one return only.
            ReturnToReconciliationAccountId = null;

            // QuickResumeAdvanced asks the Reconciliation Center to reopen advanced mode for the
            // same account.
            var navParams = new Dictionary<string, object>
            {
                ["AccountId"] = accId,
                ["QuickResumeAdvanced"] = true
            };
            _navigationService.NavigateTo(typeof(ViewModels.Reconciliation.ReconciliationCenterViewModel), navParams);
        }

        /// <summary>
        /// Change the account card display mode
        /// </summary>
        [RelayCommand]
        private void SetAccountCardDisplayMode(AccountCardDisplayMode mode)
        {
            // The view updates immediately. If the settings write raises SettingChanged,
            // OnSettingChanged finds the mode already equal and leaves it alone.
            AccountCardDisplayMode = mode;
            if (_settingsService != null)
            {
                _settingsService.AccountCardDisplayMode = mode;
            }
        }

        /// <summary>
        /// Refresh data from database
        /// </summary>
        [RelayCommand]
        private async Task RefreshAsync()
        {
            // Explicitly invalidate all caches before reload to force fresh data from DB
            _cacheInvalidationService?.InvalidateAll("ManualRefresh");
            // Invalidates every cache first so that the reload that follows reads fresh data.
            await LoadDataAsync();
        }

        /// <summary>
        /// Load transaction data - banking specific subset
        /// </summary>
        [RelayCommand]
        private async Task LoadDataAsync()
        {
            // Setting IsLoading also refreshes the empty-state flags through the constructor's
            // PropertyChanged handler.
            IsLoading = true;
            ClearError();

            try
            {
                // Sync the selected preset item with the date range (only first load)
                if (!_dateRangeInitialized)
                {
                    // Runs once per instance. With the default AllTime, the lookup finds the item
                    // the constructor already selected, so nothing changes.
                    _dateRangeInitialized = true;
                    var presetDto = DateRangePresets.FirstOrDefault(d => !d.IsSeparator && d.Preset == SelectedDateRange);
                    if (presetDto != null && SelectedDateRangePreset != presetDto)
                    {
                        SelectedDateRangePreset = presetDto;
                    }
                }

                if (_settingsService != null)
                {
                    // Just re-read from settings in case they changed
                    AmountDisplayMode = _settingsService.AmountDisplayMode;
                    AccountCardDisplayMode = _settingsService.AccountCardDisplayMode;
                }

                // Order matters: account cards must exist before an account can be selected below,
                // and the lookups are loaded before any transaction list is shown.
                await UpdateMatchedTransactionCategoriesAsync();

                // Load account cards
                await LoadAccountTabsAsync();

                // Load categories and account names for lookup
                await LoadCategoriesAsync();

                // Select pending account selection or first account
                if (AccountCards.Count > 0)
                {
                    // A pending navigation target wins. If it is not among the visible cards, for
                    // example because a filter hides it, an existing selection is kept and its
                    // transactions are reloaded. The first card is chosen only when nothing is
                    // selected.
                    var selectedTarget = (BankAccountCardViewModel?)null;
                    if (_pendingAccountSelection.HasValue)
                    {
                        selectedTarget = AccountCards.FirstOrDefault(a => a.AccountId == _pendingAccountSelection.Value);
                        _pendingAccountSelection = null;
                    }
                    
                    if (selectedTarget == null && SelectedAccount == null)
                    {
                        // The first card is chosen only when no account was selected before this
                        // load.
                        selectedTarget = AccountCards[0];
                    }
                    
                    if (selectedTarget != null)
                    {
                        await SelectAccountAsync(selectedTarget);
                    }
                    else if (SelectedAccount != null)
                    {
                        // Keeps the current account but refreshes its rows; Guid.Empty (All
                        // Accounts) becomes null.
                        await LoadTransactionsForAccountAsync(SelectedAccount.AccountId == Guid.Empty ? null : SelectedAccount.AccountId);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in the steps above, including category or account loading, ends up
                // here. The finally block still clears IsLoading.
                SetError($"Failed to load banking data: {ex.Message}");
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Check if any connection has been synced (LastSyncDate set).
        /// </summary>
        private async Task CheckBankSyncStatusAsync()
        {
            // True when at least one active connection has a LastSyncDate; an empty connection
            // list gives false.
            try
            {
                var connections = await _mediator.Send(new GetActiveBankConnectionsQuery());
                HasBankSyncedTransactions = connections.Any(c => c.LastSyncDate != null);
                _logger?.LogDebug("[Banking] Bank sync status: HasSyncedTransactions={HasSynced}", HasBankSyncedTransactions);
            }
            catch (Exception ex)
            {
                _logger?.LogWarning(ex, "[Banking] Failed to check bank sync status");
                // A failed query is logged and treated as not synced instead of being rethrown.
                HasBankSyncedTransactions = false;
            }
        }

        /// <summary>
        /// Rebuilds AccountCards from scratch in _allAccountCards order. The All Accounts card
        /// (Guid.Empty) is always kept, then the zero-balance rule and the no-pending rule are
        /// checked in turn, and only the first rule that hides a card is logged.
        /// </summary>
        private void FilterAccountCards()
        {
            _logger?.LogDebug(
                "[HideEmpty] FilterAccountCards called. HideZeroBalance={HideZero}, HideNoTransactions={HideEmpty}, TotalCards={Total}",
                HideZeroBalanceAccounts, HideAccountsWithNoTransactions, _allAccountCards.Count);

            AccountCards.Clear();
            foreach (var card in _allAccountCards)
            {
                // Always show the "All Accounts" card
                if (card.AccountId == Guid.Empty)
                {
                    AccountCards.Add(card);
                    continue;
                }

                // Hide accounts with zero bank balance AND zero calculated balance
                if (HideZeroBalanceAccounts &&
                    card.BankBalance == 0 &&
                    card.CalculatedBalance == 0)
                {
                    _logger?.LogDebug(
                        "[HideEmpty] HIDING '{Name}' — zero balance (Bank={BankBal}, Calc={CalcBal})",
                        card.AccountName, card.BankBalance, card.CalculatedBalance);
                    continue;
                }

                // Hide accounts with no pending transactions
                if (HideAccountsWithNoTransactions && !card.HasPendingTransactions)
                {
                    _logger?.LogDebug(
                        "[HideEmpty] HIDING '{Name}' — no pending transactions (PendingCount={Count})",
                        card.AccountName, card.PendingCount);
                    continue;
                }

                _logger?.LogDebug(
                    "[HideEmpty] SHOWING '{Name}' — PendingCount={Count}, BankBal={BankBal}, CalcBal={CalcBal}, HasPending={HasPending}",
                    card.AccountName, card.PendingCount, card.BankBalance, card.CalculatedBalance, card.HasPendingTransactions);

                AccountCards.Add(card);
            }

            _logger?.LogDebug(
                "[HideEmpty] Filter result: {Shown}/{Total} accounts shown",
                AccountCards.Count, _allAccountCards.Count);

            // Clearing and adding to the collection does not notify the computed properties, so
            // they are raised by hand after the rebuild.
            OnPropertyChanged(nameof(HasAccounts));
            OnPropertyChanged(nameof(HasMultipleAccounts));
            OnPropertyChanged(nameof(ShowNoAccountsState));
            OnPropertyChanged(nameof(CanShowQboMigration));
        }

        /// <summary>
        /// Load categories, account names and tags for lookup dropdowns.
        /// </summary>
        private async Task LoadCategoriesAsync()
        {
            // The lists are empty while the queries below are awaited. Exceptions propagate to the
            // caller, since this method has no handler of its own.
            Categories.Clear();
            CategoryPaths.Clear();

            // Load categories from database
            var categories = await _mediator.Send(new GetAllCategoriesQuery(IncludeHidden: false));

            foreach (var cat in categories)
            {
                // Converts the separator, so "Expenses > Food" becomes "Expenses:Food"; a null
                // FullPath falls back to the plain name.
                var fullPath = cat.FullPath?.Replace(" > ", ":") ?? cat.Name;
                var leaf = cat.Name;
                var item = new CategoryLookupItem
                {
                    Id = cat.Id,
                    Name = fullPath,              // Full path (internal identity)
                    FullPath = fullPath,          // Full path with colon separator
                    LeafName = leaf,              // Just the leaf name for LeafOnlyMode
                    IsExpense = cat.Type == "Expense",
                    IsIncome = cat.Type == "Income"
                };
                Categories.Add(item);

                // Categories and CategoryPaths receive one entry per category and per account in
                // the same order, so an index in one matches the other.
                var displayName = GetCategoryDisplayName(item);
                CategoryPaths.Add(displayName);
            }

            // Load account names from database and add them as transfer targets
            var accounts = await _mediator.Send(new GetAllAccountsQuery());
            // Non-archived accounts become transfer targets in brackets, so "Checking" becomes
            // "[Checking]". Their ids are account ids, and IsAccount tells them apart from
            // categories in the same list.
            foreach (var account in accounts.Where(a => a.Status != "Archived"))
            {
                var accountPath = $"[{account.Name}]";
                CategoryPaths.Add(accountPath);
                // Add account as a special category item for identification
                Categories.Add(new CategoryLookupItem 
                { 
                    Id = account.Id, 
                    Name = accountPath, 
                    IsAccount = true 
                });
            }

            // Load tags for the tag editor
            AvailableTags.Clear();
            var tags = await _mediator.Send(new GetAllTagsQuery());
            // Sorted case-insensitively, so "bills" and "Auto" become "Auto", "bills"; only the
            // names are kept.
            foreach (var tag in tags.OrderBy(t => t.Name, StringComparer.OrdinalIgnoreCase))
            {
                AvailableTags.Add(tag.Name);
            }
        }
    }
}
