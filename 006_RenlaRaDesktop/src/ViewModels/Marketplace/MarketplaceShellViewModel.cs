/*
 * Hosts a five-tab marketplace area: each tab's view model is resolved from the service provider
 * the first time its index is selected, then kept for the life of the shell. A shared date mode is
 * handed to the fee trends, profitability and tax center tabs. When the mode changes, only the
 * visible tab is refreshed, and the other date-aware tabs are recorded in a stale set that is
 * checked on the next tab switch. Commands open modal dialogs on the main window, and when a
 * dialog reports a change they refresh every loaded tab and clear the stale set.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.ViewModels.Transactions;
using RenlaRa.Desktop.Views.Marketplace;
using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Desktop.ViewModels.Marketplace;

public partial class MarketplaceShellViewModel : ViewModelBase, INavigationAware
{
    private readonly IServiceProvider _serviceProvider;
    private readonly INavigationService _navigationService;

    /// <summary>
    /// Tab indexes are 0 dashboard, 1 fee trends, 2 profitability, 3 tax center and 4 health check;
    /// any other value loads and refreshes nothing.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsSettlementDateMode))]
    [NotifyPropertyChangedFor(nameof(IsSaleDateMode))]
    private int _selectedTabIndex;

    [ObservableProperty]
    private MarketplaceDateMode _dateMode = MarketplaceDateMode.SettlementDate;

    public bool IsSettlementDateMode => DateMode == MarketplaceDateMode.SettlementDate;
    public bool IsSaleDateMode => DateMode == MarketplaceDateMode.SaleDate;

    [ObservableProperty]
    private MarketplaceDashboardViewModel? _dashboardViewModel;

    [ObservableProperty]
    private MarketplaceFeeTrendsViewModel? _feeTrendsViewModel;

    [ObservableProperty]
    private MarketplaceProfitabilityViewModel? _profitabilityViewModel;

    [ObservableProperty]
    private MarketplaceTaxCenterViewModel? _taxCenterViewModel;

    [ObservableProperty]
    private MarketplaceHealthCheckViewModel? _healthCheckViewModel;

    public MarketplaceShellViewModel(IServiceProvider serviceProvider, INavigationService navigationService)
    {
        _serviceProvider = serviceProvider;
        _navigationService = navigationService;
    }

    public void OnNavigatedTo(object? parameter)
    {
        EnsureTabLoaded(0);
    }

    public void OnNavigatedFrom() { }

    /// <summary>Loaded tabs that have not yet been refreshed for the current date mode.</summary>
    private readonly HashSet<int> _staleTabs = new();

    /// <summary>
    /// The stale mark is removed first, even for a tab not yet loaded, and the loaded check runs
    /// before EnsureTabLoaded. A tab created just now already got the current mode through
    /// Initialize, so it is not refreshed twice. For example, if the mode changes on tab 0 while
    /// tab 2 is loaded, the set becomes {1,2,3}; selecting tab 2 removes 2, finds it loaded, and
    /// calls UpdateDateMode once.
    /// </summary>
    partial void OnSelectedTabIndexChanged(int value)
    {
        var wasStale = _staleTabs.Remove(value) && IsTabLoaded(value);
        EnsureTabLoaded(value);
        if (wasStale)
            RefreshActiveTab();
    }

    /// <summary>
    /// Index 4 reports false, which causes no missed refresh because the health check index is
    /// never put in the stale set.
    /// </summary>
    private bool IsTabLoaded(int tabIndex) => tabIndex switch
    {
        0 => DashboardViewModel != null,
        1 => FeeTrendsViewModel != null,
        2 => ProfitabilityViewModel != null,
        3 => TaxCenterViewModel != null,
        _ => false
    };

    /// <summary>
    /// A view model is created only while its property is null, so selecting a tab again reuses the
    /// same instance and its state. The dashboard is started with OnNavigatedTo rather than a date
    /// mode.
    /// </summary>
    private void EnsureTabLoaded(int tabIndex)
    {
        switch (tabIndex)
        {
            case 0:
                if (DashboardViewModel == null)
                {
                    DashboardViewModel = _serviceProvider.GetRequiredService<MarketplaceDashboardViewModel>();
                    // Routes the dashboard's review-queue request through the shell, so the dialog
                    // closing is followed by a refresh of all loaded tabs.
                    DashboardViewModel.OnOpenReviewQueue = async () => await OpenReviewQueueAsync();
                    DashboardViewModel.OnNavigatedTo(null);
                }
                break;
            case 1:
                if (FeeTrendsViewModel == null)
                {
                    FeeTrendsViewModel = _serviceProvider.GetRequiredService<MarketplaceFeeTrendsViewModel>();
                    FeeTrendsViewModel.Initialize(DateMode);
                }
                break;
            case 2:
                if (ProfitabilityViewModel == null)
                {
                    ProfitabilityViewModel = _serviceProvider.GetRequiredService<MarketplaceProfitabilityViewModel>();
                    ProfitabilityViewModel.Initialize(DateMode);
                }
                break;
            case 3:
                if (TaxCenterViewModel == null)
                {
                    TaxCenterViewModel = _serviceProvider.GetRequiredService<MarketplaceTaxCenterViewModel>();
                    TaxCenterViewModel.Initialize(DateMode);
                }
                break;
            case 4:
                if (HealthCheckViewModel == null)
                {
                    HealthCheckViewModel = _serviceProvider.GetRequiredService<MarketplaceHealthCheckViewModel>();
                    HealthCheckViewModel.Initialize();
                }
                break;
        }
    }

    partial void OnDateModeChanged(MarketplaceDateMode value)
    {
        OnPropertyChanged(nameof(IsSettlementDateMode));
        OnPropertyChanged(nameof(IsSaleDateMode));
        // All date-aware tabs are marked, loaded or not, and the visible one is then unmarked
        // because it is refreshed right away. For example, on tab 1 switching to sale date leaves
        // {2,3} stale while tab 1 updates now.
        _staleTabs.UnionWith([1, 2, 3]);
        _staleTabs.Remove(SelectedTabIndex);
        RefreshActiveTab();
    }

    /// <summary>
    /// Only the visible tab is told about a new date mode. Tabs that are loaded but not selected
    /// get it when next selected or on the next RefreshAllTabsAsync call. The health check takes no date mode and is
    /// never refreshed here.
    /// </summary>
    private void RefreshActiveTab()
    {
        switch (SelectedTabIndex)
        {
            case 0:
                DashboardViewModel?.OnNavigatedTo(null);
                break;
            case 1:
                FeeTrendsViewModel?.UpdateDateMode(DateMode);
                break;
            case 2:
                ProfitabilityViewModel?.UpdateDateMode(DateMode);
                break;
            case 3:
                TaxCenterViewModel?.UpdateDateMode(DateMode);
                break;
        }
    }

    // ─── Commands ────────────────────────────────────────────────────────────

    [RelayCommand]
    private async Task AddMarketplaceAsync()
    {
        // Without a main window to own the dialog, the command does nothing.
        var window = App.MainWindow;
        if (window == null) return;

        var vm = _serviceProvider.GetRequiredService<MarketplaceWizardViewModel>();
        var success = await MarketplaceWizardDialog.ShowAsync(window, vm);
        if (success != null)
            await RefreshAllTabsAsync();
    }

    [RelayCommand]
    private async Task ImportSettlementAsync()
    {
        var window = App.MainWindow;
        if (window == null) return;

        var vm = _serviceProvider.GetRequiredService<SettlementImportViewModel>();
        // The callbacks only set flags while the dialog is open, and the flags are acted on after
        // it closes, so the review queue or ledger never opens over the import dialog. If both are
        // set, the review queue wins.
        var openReviewQueue = false;
        var viewInLedger = false;
        var completed = false;
        vm.OnOpenReviewQueue = () => openReviewQueue = true;
        vm.OnViewInLedger = () => viewInLedger = true;
        vm.OnComplete = () => completed = true;
        await SettlementImportDialog.ShowAsync(window, vm);
        if (completed)
            await RefreshAllTabsAsync();
        if (openReviewQueue)
            await OpenReviewQueueAsync();
        else if (viewInLedger)
            _navigationService.NavigateTo(typeof(TransactionListViewModel));
    }

    [RelayCommand]
    private async Task OpenConnectionsAsync()
    {
        var window = App.MainWindow;
        if (window == null) return;

        var vm = _serviceProvider.GetRequiredService<ConnectionManagementViewModel>();
        // Changes made inside the dialog refresh the tabs at once, and closing it refreshes them
        // again whether or not anything changed.
        vm.OnConnectionChanged = async () => await RefreshAllTabsAsync();
        await ConnectionManagementView.ShowAsync(window, vm);
        await RefreshAllTabsAsync();
    }

    [RelayCommand]
    private async Task OpenReviewQueueAsync()
    {
        var window = App.MainWindow;
        if (window == null) return;

        var vm = _serviceProvider.GetRequiredService<ReviewQueueViewModel>();
        // The badge refresh reaches the dashboard only if its tab has been loaded; otherwise the
        // call is skipped.
        vm.OnRefreshBadge = () => DashboardViewModel?.OnNavigatedTo(null);
        await ReviewQueueView.ShowAsync(window, vm);
        await RefreshAllTabsAsync();
    }

    [RelayCommand]
    private async Task OpenProductCostsAsync()
    {
        var window = App.MainWindow;
        if (window == null) return;

        var vm = _serviceProvider.GetRequiredService<ProductCostDialogViewModel>();
        var updated = await ProductCostDialog.ShowAsync(window, vm);
        if (updated)
            await RefreshAllTabsAsync();
    }

    [RelayCommand]
    private void SetDateMode(string mode)
    {
        // Any value other than "sale" in any letter case, including null, selects settlement date.
        DateMode = string.Equals(mode, "sale", StringComparison.OrdinalIgnoreCase)
            ? MarketplaceDateMode.SaleDate
            : MarketplaceDateMode.SettlementDate;
    }

    /// <summary>
    /// Runs synchronously and returns a completed task; the child calls are not awaited here. The
    /// stale set is cleared because every loaded date-aware tab receives the current mode below.
    /// Unlike RefreshActiveTab, this also reinitializes a loaded health check.
    /// </summary>
    private Task RefreshAllTabsAsync()
    {
        _staleTabs.Clear();
        DashboardViewModel?.OnNavigatedTo(null);
        FeeTrendsViewModel?.UpdateDateMode(DateMode);
        ProfitabilityViewModel?.UpdateDateMode(DateMode);
        TaxCenterViewModel?.UpdateDateMode(DateMode);
        HealthCheckViewModel?.Initialize();
        return Task.CompletedTask;
    }
}
