/*
 * Coordinates a dashboard of thirteen injected widget view models, giving one shared date range to
 * the date-scoped widgets and loading every widget concurrently so that one failure does not stop
 * the others. Loads start from navigation, from a view-mode change, from picking a new date range
 * or from the refresh command, and every path runs LoadAllDataAsync. Cache invalidation events
 * only raise a reload flag, which the next navigation or cache restore consumes. The first load
 * also picks a default date range based on the current month. Expand, collapse and invert commands
 * set IsExpanded on every widget, including Subscriptions even when that widget is not loaded.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Models;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.ViewModels.Dashboard.Widgets;
using RenlaRa.Desktop.ViewModels.Investments;

namespace RenlaRa.Desktop.ViewModels.Dashboard;

public partial class DashboardViewModel : ViewModelBase, INavigationAware, ICacheableViewModel
{
    private readonly IViewModeService _viewModeService;
    private readonly ICacheInvalidationService? _cacheInvalidationService;
    private readonly IDesktopSettingsService _settingsService;
    /// <summary>
    /// Set by OnCacheInvalidated and reset to false by OnNavigatedTo or OnRestoredFromCache; it
    /// records that an invalidation arrived since the last consuming call.
    /// </summary>
    private bool _needsReload;

    [ObservableProperty]
    private NetWorthWidgetViewModel _netWorthWidget;

    [ObservableProperty]
    private AccountsSummaryWidgetViewModel _accountsSummaryWidget;

    [ObservableProperty]
    private SpendingWidgetViewModel _spendingWidget;

    [ObservableProperty]
    private RecentTransactionsWidgetViewModel _recentTransactionsWidget;

    [ObservableProperty]
    private ActionItemsWidgetViewModel _actionItemsWidget;

    [ObservableProperty]
    private UpcomingScheduledWidgetViewModel _upcomingScheduledWidget;

    [ObservableProperty]
    private PortfolioSummaryWidgetViewModel _portfolioSummaryWidget;

    [ObservableProperty]
    private BudgetStatusWidgetViewModel _budgetStatusWidget;

    [ObservableProperty]
    private UncategorizedTransactionsWidgetViewModel _uncategorizedTransactionsWidget;

    [ObservableProperty]
    private CashFlowChartWidgetViewModel _cashFlowChartWidget;

    [ObservableProperty]
    private SpendingPieChartWidgetViewModel _spendingPieChartWidget;

    [ObservableProperty]
    private SubscriptionsWidgetViewModel _subscriptionsWidget;

    [ObservableProperty]
    private UpcomingInvoicesWidgetViewModel _upcomingInvoicesWidget;

    /// <summary>
    /// Guards the one-time default selection inside LoadAllDataAsync; once true, later loads never
    /// overwrite the selected option.
    /// </summary>
    private bool _defaultDateRangeApplied;

    /// <summary>
    /// Null until the first load applies a default; its generated setter calls
    /// OnSelectedDateRangeOptionChanged, which starts a reload.
    /// </summary>
    [ObservableProperty]
    private DateRangeOption _selectedDateRangeOption;

    /// <summary>
    /// Recomputed on each read, so relative ranges such as Last 30 Days follow today's date; falls
    /// back to This Month while no option is selected.
    /// </summary>
    public DateRange CurrentDateRange => GetDateRange(SelectedDateRangeOption?.Type ?? DateRangeType.ThisMonth);
    /// <summary>
    /// Shows the start as abbreviated month and day and the end with the year appended; both sides
    /// read CurrentDateRange, so the range is computed twice per call.
    /// </summary>
    public string DateRangeDisplayText => $"{CurrentDateRange.Start:MMM d} - {CurrentDateRange.End:MMM d, yyyy}";

    /// <summary>
    /// Whether the Subscriptions feature is enabled.
    /// When disabled, the Subscriptions widget is not loaded.
    /// </summary>
    public bool IsSubscriptionsFeatureEnabled => _settingsService.FeatureSubscriptionsEnabled;

    /// <summary>
    /// Falls back to All and its display name when the service reports nothing.
    /// </summary>
    public ViewMode CurrentViewMode => _viewModeService?.CurrentMode ?? ViewMode.All;
    public string ViewModeDisplayName => _viewModeService?.CurrentModeDisplayName ?? "All";

    /// <summary>
    /// The order matters: LoadAllDataAsync picks its default by index, where 3 is Last 90 Days and
    /// 4 is This Year.
    /// </summary>
    public ObservableCollection<DateRangeOption> DateRangeOptions { get; } = new()
    {
        new DateRangeOption("This Month", DateRangeType.ThisMonth),
        new DateRangeOption("Last Month", DateRangeType.LastMonth),
        new DateRangeOption("Last 30 Days", DateRangeType.Last30Days),
        new DateRangeOption("Last 90 Days", DateRangeType.Last90Days),
        new DateRangeOption("This Year", DateRangeType.ThisYear),
        new DateRangeOption("Last Year", DateRangeType.LastYear)
    };

    public DashboardViewModel(
        NetWorthWidgetViewModel netWorthWidget,
        AccountsSummaryWidgetViewModel accountsSummaryWidget,
        SpendingWidgetViewModel spendingWidget,
        RecentTransactionsWidgetViewModel recentTransactionsWidget,
        ActionItemsWidgetViewModel actionItemsWidget,
        UpcomingScheduledWidgetViewModel upcomingScheduledWidget,
        PortfolioSummaryWidgetViewModel portfolioSummaryWidget,
        BudgetStatusWidgetViewModel budgetStatusWidget,
        UncategorizedTransactionsWidgetViewModel uncategorizedTransactionsWidget,
        CashFlowChartWidgetViewModel cashFlowChartWidget,
        SpendingPieChartWidgetViewModel spendingPieChartWidget,
        SubscriptionsWidgetViewModel subscriptionsWidget,
        UpcomingInvoicesWidgetViewModel upcomingInvoicesWidget,
        IViewModeService viewModeService,
        IDesktopSettingsService settingsService,
        ILogger<DashboardViewModel> logger,
        ICacheInvalidationService? cacheInvalidationService = null)
    {
        _netWorthWidget = netWorthWidget;
        _accountsSummaryWidget = accountsSummaryWidget;
        _spendingWidget = spendingWidget;
        _recentTransactionsWidget = recentTransactionsWidget;
        _actionItemsWidget = actionItemsWidget;
        _upcomingScheduledWidget = upcomingScheduledWidget;
        _portfolioSummaryWidget = portfolioSummaryWidget;
        _budgetStatusWidget = budgetStatusWidget;
        _uncategorizedTransactionsWidget = uncategorizedTransactionsWidget;
        _cashFlowChartWidget = cashFlowChartWidget;
        _spendingPieChartWidget = spendingPieChartWidget;
        _subscriptionsWidget = subscriptionsWidget;
        _upcomingInvoicesWidget = upcomingInvoicesWidget;
        _viewModeService = viewModeService;
        _settingsService = settingsService;
        _cacheInvalidationService = cacheInvalidationService;
        Logger = logger;

        // Each view-mode change notifies the two mode properties and reloads every widget.
        _viewModeService.ViewModeChanged += OnViewModeChanged;

        // The invalidation service is optional; without it _needsReload is never set, and only the
        // unconditional loads happen.
        if (_cacheInvalidationService != null)
        {
            _cacheInvalidationService.CacheInvalidated += OnCacheInvalidated;
        }
    }

    private void OnCacheInvalidated(object? sender, CacheInvalidatedEventArgs e)
    {
        // Only flags the reload instead of loading now; the flag is acted on at the next
        // OnNavigatedTo or OnRestoredFromCache.
        _needsReload = true;
    }

    /// <summary>
    /// Maps the picker type to a concrete range; unknown enum values fall back to This Month, and
    /// Last Year passes today's year minus one to ForYear.
    /// </summary>
    private static DateRange GetDateRange(DateRangeType type) => type switch
    {
        DateRangeType.ThisMonth => DateRange.ThisMonth(),
        DateRangeType.LastMonth => DateRange.LastMonth(),
        DateRangeType.Last30Days => DateRange.LastDays(30),
        DateRangeType.Last90Days => DateRange.LastDays(90),
        DateRangeType.ThisYear => DateRange.ThisYear(),
        DateRangeType.LastYear => DateRange.ForYear(DateTime.Today.Year - 1),
        _ => DateRange.ThisMonth()
    };

    private void OnViewModeChanged(object? sender, ViewModeChangedEventArgs e)
    {
        // Raised before the reload starts, so bindings that show the mode update at once rather
        // than after the widgets finish.
        OnPropertyChanged(nameof(CurrentViewMode));
        OnPropertyChanged(nameof(ViewModeDisplayName));

        // Reload all widgets with new view mode
        _ = LoadAllDataAsync();
    }

    public void OnNavigatedTo(object? parameter)
    {
        // A pending invalidation is consumed here: the flag is reset and ClearDirty(CacheType.All)
        // is called before the full load below.
        if (_needsReload)
        {
            _needsReload = false;
            _cacheInvalidationService?.ClearDirty(CacheType.All);
        }

        // Runs on every navigation, flagged or not; the task is discarded because LoadAllDataAsync
        // catches and logs its own exceptions.
        _ = LoadAllDataAsync();
    }

    public void OnNavigatedFrom()
    {
    }

    public bool ShouldCache => false;

    public void OnRestoredFromCache()
    {
        // Unlike OnNavigatedTo, a restore reloads only when an invalidation arrived, and it does
        // not call ClearDirty.
        if (_needsReload)
        {
            _needsReload = false;
            _ = LoadAllDataAsync();
        }
    }

    /// <summary>
    /// The RelayCommand attribute generates LoadAllDataCommand, which wraps this method.
    /// </summary>
    [RelayCommand]
    private async Task LoadAllDataAsync()
    {
        // Reset in the finally block, so IsLoading returns to false even when loading throws.
        IsLoading = true;
        Logger?.LogDebug("Dashboard: loading all widgets");

        try
        {
            // Apply the default date range lazily on first load:
            // Last 90 Days in January to March, This Year otherwise.
            if (!_defaultDateRangeApplied)
            {
                // Assigns the backing field, not the generated property, so
                // OnSelectedDateRangeOptionChanged does not fire and start a second, nested load;
                // the three change notifications are then raised by hand.
                _defaultDateRangeApplied = true;
                // Example: in February Month is 2, which is at most 3, so index 3 (Last 90 Days)
                // is chosen; in July Month is 7, giving index 4 (This Year).
                int targetIndex = DateTime.Today.Month <= 3 ? 3 : 4; // Last 90 Days or This Year
                _selectedDateRangeOption = DateRangeOptions[targetIndex];
                OnPropertyChanged(nameof(SelectedDateRangeOption));
                OnPropertyChanged(nameof(CurrentDateRange));
                OnPropertyChanged(nameof(DateRangeDisplayText));
            }

            // Read once, so the three date-scoped widgets share one computed range; the ranges are
            // set before the load tasks are built, so each of those widgets loads with the new
            // range.
            var dateRange = CurrentDateRange;

            // Set date ranges on all date-scoped widgets
            SpendingWidget.SetDateRange(dateRange);
            CashFlowChartWidget.SetDateRange(dateRange);
            SpendingPieChartWidget.SetDateRange(dateRange);

            // Load all widget data in parallel.
            var loadTasks = new List<Task>
            {
                LoadWidgetSafe("NetWorth", () => NetWorthWidget.LoadDataCommand.ExecuteAsync(null)),
                LoadWidgetSafe("AccountsSummary", () => AccountsSummaryWidget.LoadDataCommand.ExecuteAsync(null)),
                LoadWidgetSafe("Spending", () => SpendingWidget.LoadDataCommand.ExecuteAsync(null)),
                LoadWidgetSafe("RecentTransactions", () => RecentTransactionsWidget.LoadDataCommand.ExecuteAsync(null)),
                LoadWidgetSafe("ActionItems", () => ActionItemsWidget.LoadDataCommand.ExecuteAsync(null)),
                LoadWidgetSafe("UpcomingScheduled", () => UpcomingScheduledWidget.LoadCommand.ExecuteAsync(null)),
                LoadWidgetSafe("PortfolioSummary", () => PortfolioSummaryWidget.LoadCommand.ExecuteAsync(null)),
                LoadWidgetSafe("BudgetStatus", () => BudgetStatusWidget.LoadDataCommand.ExecuteAsync(null)),
                LoadWidgetSafe("UncategorizedTransactions", () => UncategorizedTransactionsWidget.LoadCommand.ExecuteAsync(null)),
                LoadWidgetSafe("CashFlowChart", () => CashFlowChartWidget.LoadDataCommand.ExecuteAsync(null)),
                LoadWidgetSafe("SpendingPieChart", () => SpendingPieChartWidget.LoadDataCommand.ExecuteAsync(null)),
                LoadWidgetSafe("UpcomingInvoices", () => UpcomingInvoicesWidget.LoadCommand.ExecuteAsync(null))
            };

            // Only load Subscriptions widget if feature is enabled
            if (_settingsService.FeatureSubscriptionsEnabled)
            {
                // Added only when the feature is on, so a disabled feature skips this load while
                // the other twelve widgets still load.
                loadTasks.Add(LoadWidgetSafe("Subscriptions", () => SubscriptionsWidget.LoadDataCommand.ExecuteAsync(null)));
            }

            // Each task is wrapped by LoadWidgetSafe, so WhenAll completes normally even when
            // widgets fail; the catch below covers errors raised outside those wrappers, such as
            // from SetDateRange.
            await Task.WhenAll(loadTasks);
            Logger?.LogDebug("Dashboard: all widgets loaded");
        }
        catch (Exception ex)
        {
            Logger?.LogError(ex, "Dashboard: unexpected error during widget loading");
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Invokes a widget load function with error isolation.
    /// A failure in one widget does not cascade to sibling widgets.
    /// </summary>
    private async Task LoadWidgetSafe(string widgetName, Func<Task> loadFunc)
    {
        try
        {
            // Awaiting inside the try catches both a synchronous throw from loadFunc and a fault
            // of the task it returns, and logs either one with the widget name.
            await loadFunc();
        }
        catch (Exception ex)
        {
            Logger?.LogError(ex, "Dashboard: widget '{WidgetName}' failed to load", widgetName);
        }
    }

    [RelayCommand]
    private async Task RefreshAsync()
    {
        // Invalidate all caches
        _cacheInvalidationService?.InvalidateAll("ManualRefresh");
        // Caches are invalidated with reason ManualRefresh before the reload, and the reload is
        // awaited, so the refresh command stays running until every widget finishes.
        await LoadAllDataAsync();
    }

    [RelayCommand]
    private void CollapseAll()
    {
        // Subscriptions is collapsed too, even when its feature is disabled and it was never
        // loaded.
        NetWorthWidget.IsExpanded = false;
        AccountsSummaryWidget.IsExpanded = false;
        SpendingWidget.IsExpanded = false;
        RecentTransactionsWidget.IsExpanded = false;
        ActionItemsWidget.IsExpanded = false;
        UpcomingScheduledWidget.IsExpanded = false;
        PortfolioSummaryWidget.IsExpanded = false;
        BudgetStatusWidget.IsExpanded = false;
        UncategorizedTransactionsWidget.IsExpanded = false;
        CashFlowChartWidget.IsExpanded = false;
        SpendingPieChartWidget.IsExpanded = false;
        SubscriptionsWidget.IsExpanded = false;
        UpcomingInvoicesWidget.IsExpanded = false;
    }

    [RelayCommand]
    private void ExpandAll()
    {
        NetWorthWidget.IsExpanded = true;
        AccountsSummaryWidget.IsExpanded = true;
        SpendingWidget.IsExpanded = true;
        RecentTransactionsWidget.IsExpanded = true;
        ActionItemsWidget.IsExpanded = true;
        UpcomingScheduledWidget.IsExpanded = true;
        PortfolioSummaryWidget.IsExpanded = true;
        BudgetStatusWidget.IsExpanded = true;
        UncategorizedTransactionsWidget.IsExpanded = true;
        CashFlowChartWidget.IsExpanded = true;
        SpendingPieChartWidget.IsExpanded = true;
        SubscriptionsWidget.IsExpanded = true;
        UpcomingInvoicesWidget.IsExpanded = true;
    }

    [RelayCommand]
    private void InvertAll()
    {
        // Each widget toggles on its own, so a mixed set stays mixed: expanded widgets collapse
        // and collapsed ones expand.
        NetWorthWidget.IsExpanded = !NetWorthWidget.IsExpanded;
        AccountsSummaryWidget.IsExpanded = !AccountsSummaryWidget.IsExpanded;
        SpendingWidget.IsExpanded = !SpendingWidget.IsExpanded;
        RecentTransactionsWidget.IsExpanded = !RecentTransactionsWidget.IsExpanded;
        ActionItemsWidget.IsExpanded = !ActionItemsWidget.IsExpanded;
        UpcomingScheduledWidget.IsExpanded = !UpcomingScheduledWidget.IsExpanded;
        PortfolioSummaryWidget.IsExpanded = !PortfolioSummaryWidget.IsExpanded;
        BudgetStatusWidget.IsExpanded = !BudgetStatusWidget.IsExpanded;
        UncategorizedTransactionsWidget.IsExpanded = !UncategorizedTransactionsWidget.IsExpanded;
        CashFlowChartWidget.IsExpanded = !CashFlowChartWidget.IsExpanded;
        SpendingPieChartWidget.IsExpanded = !SpendingPieChartWidget.IsExpanded;
        SubscriptionsWidget.IsExpanded = !SubscriptionsWidget.IsExpanded;
        UpcomingInvoicesWidget.IsExpanded = !UpcomingInvoicesWidget.IsExpanded;
    }

    partial void OnSelectedDateRangeOptionChanged(DateRangeOption value)
    {
        // Called by the generated SelectedDateRangeOption setter when the value changes; it
        // notifies the derived range properties and reloads, which passes the new range to the
        // date-scoped widgets.
        OnPropertyChanged(nameof(CurrentDateRange));
        OnPropertyChanged(nameof(DateRangeDisplayText));
        _ = LoadAllDataAsync();
    }
}
