/*
 * Hosts five investment child view models behind a tab index and routes navigation to them. The
 * constructor builds every child, passing the shared mediator to all of them and the optional
 * services and loggers only to the children that take them. Entering the shell loads only the
 * selected tab, while switching tabs raises the five selection flags and loads the newly chosen
 * child. Leaving the shell notifies all five children, loaded or not.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Banking.Services;
using RenlaRa.Application.Investments.Interfaces;
using RenlaRa.Application.Investments.Services;
using RenlaRa.Desktop.Services;

namespace RenlaRa.Desktop.ViewModels.Investments;

public partial class InvestmentShellViewModel : ViewModelBase, INavigationAware
{
    /// <summary>
    /// Tab position 0 to 4, in the order Holdings, Transactions, Securities, Price History,
    /// Performance; the toolkit generates SelectedTabIndex and calls OnSelectedTabIndexChanged only
    /// when a different value is set.
    /// </summary>
    [ObservableProperty] private int _selectedTabIndex;

    public HoldingsViewModel HoldingsViewModel { get; }
    public InvestmentTransactionsViewModel TransactionsViewModel { get; }
    public SecuritiesManagementViewModel SecuritiesViewModel { get; }
    public PriceHistoryViewModel PriceHistoryViewModel { get; }
    public PerformanceViewModel PerformanceViewModel { get; }

    /// <summary>
    /// These computed flags raise no change notice of their own, so OnSelectedTabIndexChanged
    /// raises all five.
    /// </summary>
    public bool IsHoldingsTabSelected => SelectedTabIndex == 0;
    public bool IsTransactionsTabSelected => SelectedTabIndex == 1;
    public bool IsSecuritiesTabSelected => SelectedTabIndex == 2;
    public bool IsPriceHistoryTabSelected => SelectedTabIndex == 3;
    public bool IsPerformanceTabSelected => SelectedTabIndex == 4;

    public InvestmentShellViewModel(
        IMediator mediator,
        IBankSyncService? bankSyncService = null,
        ISnapTradeSyncService? snapTradeSyncService = null,
        ICacheInvalidationService? cacheInvalidationService = null,
        IWalletBalanceProviderFactory? walletProviderFactory = null,
        IScopedMediator? scopedMediator = null,
        IMarketDataSettingsProvider? marketDataSettingsProvider = null,
        ILogger<HoldingsViewModel>? holdingsLogger = null,
        ILogger<PriceHistoryViewModel>? priceHistoryLogger = null,
        ILogger<PerformanceViewModel>? performanceLogger = null)
    {
        // Missing optional services stay null and are passed on as null; Holdings is the only
        // child given the sync, cache and wallet services.
        HoldingsViewModel = new HoldingsViewModel(mediator, bankSyncService, snapTradeSyncService, cacheInvalidationService, walletProviderFactory, scopedMediator, holdingsLogger);
        TransactionsViewModel = new InvestmentTransactionsViewModel(mediator);
        SecuritiesViewModel = new SecuritiesManagementViewModel(mediator);
        PriceHistoryViewModel = new PriceHistoryViewModel(mediator, marketDataSettingsProvider, priceHistoryLogger);
        PerformanceViewModel = new PerformanceViewModel(mediator, performanceLogger);
    }

    public void OnNavigatedTo(object? parameter)
    {
        // An index outside 0 to 4 matches no case, so no child is loaded.
        switch (SelectedTabIndex)
        {
            case 0: HoldingsViewModel.OnNavigatedTo(parameter); break;
            case 1: TransactionsViewModel.OnNavigatedTo(parameter); break;
            case 2: SecuritiesViewModel.OnNavigatedTo(parameter); break;
            case 3: PriceHistoryViewModel.OnNavigatedTo(parameter); break;
            case 4: PerformanceViewModel.OnNavigatedTo(parameter); break;
        }
    }

    public void OnNavigatedFrom()
    {
        HoldingsViewModel.OnNavigatedFrom();
        TransactionsViewModel.OnNavigatedFrom();
        SecuritiesViewModel.OnNavigatedFrom();
        PriceHistoryViewModel.OnNavigatedFrom();
        PerformanceViewModel.OnNavigatedFrom();
    }

    partial void OnSelectedTabIndexChanged(int value)
    {
        // Notify tab selection property changes
        OnPropertyChanged(nameof(IsHoldingsTabSelected));
        OnPropertyChanged(nameof(IsTransactionsTabSelected));
        OnPropertyChanged(nameof(IsSecuritiesTabSelected));
        OnPropertyChanged(nameof(IsPriceHistoryTabSelected));
        OnPropertyChanged(nameof(IsPerformanceTabSelected));

        // Lazy load the selected tab's data
        switch (value)
        {
            case 0: HoldingsViewModel.OnNavigatedTo(null); break;
            case 1: TransactionsViewModel.OnNavigatedTo(null); break;
            case 2: SecuritiesViewModel.OnNavigatedTo(null); break;
            case 3: PriceHistoryViewModel.OnNavigatedTo(null); break;
            case 4: PerformanceViewModel.OnNavigatedTo(null); break;
        }
    }
}
