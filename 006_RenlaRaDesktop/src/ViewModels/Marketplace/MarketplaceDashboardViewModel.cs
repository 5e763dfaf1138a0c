/*
 * Loads and presents a marketplace dashboard. On each navigation to it, LoadDataAsync sends a
 * series of mediator queries and refills the observable collections and counters the view binds
 * to. Accounts are fetched first and decide whether summaries and pending settlements are queried.
 * Settlements are then gathered per account, the unmapped fee count is refreshed and up to three
 * insights are loaded. Deleting an account reruns the same load, and changes to the unmapped fee
 * count are broadcast through the weak reference messenger.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using MediatR;
using RenlaRa.Desktop.Services;
using RenlaRa.Application.Marketplace.Commands.DeleteMarketplaceAccount;
using RenlaRa.Application.Marketplace.DTOs;
using RenlaRa.Application.Marketplace.Queries.GetMarketplaceAccounts;
using RenlaRa.Application.Marketplace.Queries.GetMarketplaceInsights;
using RenlaRa.Application.Marketplace.Queries.GetMarketplaceSummary;
using RenlaRa.Application.Marketplace.Queries.GetPendingSettlements;
using RenlaRa.Application.Marketplace.Queries.GetSettlements;
using RenlaRa.Application.Marketplace.Queries.GetUnmappedFeeCount;

namespace RenlaRa.Desktop.ViewModels.Marketplace;

public partial class MarketplaceDashboardViewModel : ViewModelBase, INavigationAware
{
    private readonly IMediator _mediator;
    private readonly INavigationService _navigationService;

    [ObservableProperty]
    private bool _hasAccounts;

    [ObservableProperty]
    private bool _isSortEnabled = true;

    [ObservableProperty]
    private bool _showEmptyState = true;

    [ObservableProperty]
    private int _unmappedFeeCount;

    [ObservableProperty]
    private int _pendingReconciliationCount;

    /// <summary>
    /// Changing the mode raises change notifications for all three Show flags, so at most one of
    /// them is true for a given mode value.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowLargeCards))]
    [NotifyPropertyChangedFor(nameof(ShowCompactCards))]
    [NotifyPropertyChangedFor(nameof(ShowDropdownList))]
    private MarketplaceCardDisplayMode _cardDisplayMode;

    public bool ShowLargeCards => CardDisplayMode == MarketplaceCardDisplayMode.LargeCards;
    public bool ShowCompactCards => CardDisplayMode == MarketplaceCardDisplayMode.CompactCards;
    public bool ShowDropdownList => CardDisplayMode == MarketplaceCardDisplayMode.DropdownList;

    /// <summary>
    /// Set by the owner of this view model; OpenReviewQueue does nothing while it is null.
    /// </summary>
    public Action? OnOpenReviewQueue { get; set; }

    public bool HasUnmappedFees => UnmappedFeeCount > 0;
    public bool HasPendingReconciliation => PendingReconciliationCount > 0;

    /// <summary>
    /// Runs only when the value actually changes, so a badge message is sent once per new count,
    /// including when the count drops to zero.
    /// </summary>
    partial void OnUnmappedFeeCountChanged(int value)
    {
        OnPropertyChanged(nameof(HasUnmappedFees));
        WeakReferenceMessenger.Default.Send(new MarketplaceBadgeChangedMessage(value));
    }

    partial void OnPendingReconciliationCountChanged(int value)
    {
        OnPropertyChanged(nameof(HasPendingReconciliation));
    }

    [RelayCommand]
    private void OpenReviewQueue()
    {
        OnOpenReviewQueue?.Invoke();
    }

    public ObservableCollection<MarketplaceAccountDto> Accounts { get; } = [];
    public ObservableCollection<MarketplaceSummaryDto> AccountSummaries { get; } = [];
    public ObservableCollection<SettlementDto> RecentSettlements { get; } = [];
    public ObservableCollection<PendingSettlementDto> PendingSettlements { get; } = [];
    public ObservableCollection<MarketplaceInsightDto> Insights { get; } = [];

    public MarketplaceDashboardViewModel(IMediator mediator, INavigationService navigationService)
    {
        _mediator = mediator;
        _navigationService = navigationService;
    }

    public void OnNavigatedTo(object? parameter)
    {
        // The load is started without awaiting. Its exceptions are caught inside LoadDataAsync and
        // shown through SetError, so navigation returns at once.
        _ = LoadDataAsync();
    }

    public void OnNavigatedFrom()
    {
    }

    [RelayCommand]
    private void SetCardDisplayMode(MarketplaceCardDisplayMode mode)
    {
        CardDisplayMode = mode;
    }

    [RelayCommand]
    private void ViewSettlement(SettlementDto settlement)
    {
        _navigationService.NavigateTo<SettlementDetailViewModel>(settlement.Id);
    }

    [RelayCommand]
    private async Task DeleteAccountAsync(MarketplaceAccountDto account)
    {
        // The load called after the delete sets IsLoading back to false in its own finally block
        // before this method's finally runs.
        IsLoading = true;
        ClearError();
        try
        {
            await _mediator.Send(new DeleteMarketplaceAccountCommand(account.Id));
            // Reloading after the delete rebuilds every collection from the queries rather than
            // removing the single account locally.
            await LoadDataAsync();
        }
        catch (Exception ex)
        {
            SetError($"Failed to delete account: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private async Task LoadDataAsync()
    {
        IsLoading = true;
        ClearError();
        try
        {
            // A failing query jumps to the catch and leaves the collections as earlier steps left
            // them. For example, if the summary query fails, Accounts is already refilled and
            // AccountSummaries is empty, while PendingSettlements and RecentSettlements keep their
            // previous items.
            var accounts = await _mediator.Send(new GetMarketplaceAccountsQuery());
            Accounts.Clear();
            foreach (var account in accounts)
                Accounts.Add(account);
            HasAccounts = Accounts.Count > 0;
            ShowEmptyState = !HasAccounts;

            AccountSummaries.Clear();
            // With no accounts the summaries are only cleared, and PendingReconciliationCount
            // is reset to zero.
            if (!HasAccounts)
                PendingReconciliationCount = 0;
            if (HasAccounts)
            {
                var summaries = await _mediator.Send(new GetMarketplaceSummaryQuery());
                foreach (var summary in summaries)
                    AccountSummaries.Add(summary);
                PendingReconciliationCount = summaries.Sum(s => s.PendingReconciliationCount);
            }

            PendingSettlements.Clear();
            if (HasAccounts)
            {
                var pending = await _mediator.Send(new GetPendingSettlementsQuery());
                foreach (var item in pending)
                    PendingSettlements.Add(item);
                // When accounts exist, this assignment replaces the sum taken from the summaries,
                // so the count left is the number of pending settlements returned.
                PendingReconciliationCount = pending.Count;
            }

            RecentSettlements.Clear();
            var allSettlements = new List<SettlementDto>();
            // Settlements are queried one account at a time, in sequence. With no accounts the
            // loop is skipped and RecentSettlements stays empty.
            foreach (var account in accounts)
            {
                var settlements = await _mediator.Send(new GetSettlementsQuery(account.Id));
                allSettlements.AddRange(settlements);
            }

            // Settlements from all accounts are sorted newest PeriodEnd first and cut to 20. For
            // example, three accounts with 15 settlements each give 45 entries, of which the 20
            // latest are shown.
            foreach (var settlement in allSettlements.OrderByDescending(s => s.PeriodEnd).Take(20))
                RecentSettlements.Add(settlement);

            // Failures here are absorbed inside RefreshUnmappedCountAsync, so a failing fee count
            // query does not stop the insights from loading.
            await RefreshUnmappedCountAsync();

            // Insights are requested even when there are no accounts, capped at three per request.
            var insightsResult = await _mediator.Send(new GetMarketplaceInsightsQuery { MaxInsights = 3 });
            Insights.Clear();
            foreach (var insight in insightsResult.Insights)
                Insights.Add(insight);
        }
        catch (Exception ex)
        {
            SetError($"Failed to load marketplace data: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
        }
    }

    private async Task RefreshUnmappedCountAsync()
    {
        try
        {
            var count = await _mediator.Send(new GetUnmappedFeeCountQuery());
            UnmappedFeeCount = count;
        }
        catch
        {
            // Any error sets the count to zero. This clears HasUnmappedFees and, if the count was
            // nonzero, sends a badge message carrying zero.
            UnmappedFeeCount = 0;
        }
    }
}
