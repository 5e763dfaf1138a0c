using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using MediatR;
using RenlaRa.Application.Marketplace.Queries.GetMarketplaceAccounts;
using RenlaRa.Desktop.Services;

namespace RenlaRa.Desktop.ViewModels.Reports;

/// <summary>
/// Base of the marketplace reports (fee trends, monthly comparison, product profitability): a
/// report over the date range that can be narrowed to one marketplace account instead of a
/// ledger account, business type or tag.
/// </summary>
public abstract partial class MarketplaceReportViewModelBase : ReportViewModelBase
{
    protected MarketplaceReportViewModelBase(
        IMediator mediator,
        INavigationService? navigationService = null,
        IDesktopSettingsService? settingsService = null,
        ICacheInvalidationService? cacheInvalidationService = null)
        : base(mediator, navigationService, settingsService, cacheInvalidationService)
    {
    }

    /// <summary>
    /// "All Marketplaces" followed by each marketplace account.
    /// </summary>
    public ObservableCollection<MarketplaceAccountFilterItem> AccountFilters { get; } = [];

    [ObservableProperty]
    private MarketplaceAccountFilterItem? _selectedMarketplaceAccount;

    public override bool ShowAccountFilter => false;
    public override bool ShowBusinessTypeFilter => false;
    public override bool ShowTagFilter => false;

    /// <summary>
    /// The marketplace account the report is narrowed to, or null for all of them.
    /// </summary>
    protected Guid? GetSelectedAccountFilter()
        => SelectedMarketplaceAccount is { IsAll: false, Id: { } id } ? id : null;

    public override async Task InitializeAsync()
    {
        AccountFilters.Clear();
        AccountFilters.Add(new MarketplaceAccountFilterItem { Name = "All Marketplaces", IsAll = true });
        try
        {
            var accounts = await Mediator.Send(new GetMarketplaceAccountsQuery());
            foreach (var account in accounts.OrderBy(a => a.Name))
            {
                AccountFilters.Add(new MarketplaceAccountFilterItem
                {
                    Id = account.Id,
                    Name = account.Name,
                    Platform = account.Platform.ToString()
                });
            }
        }
        catch
        {
            // Without the account list the report still runs over every marketplace.
        }
        SelectedMarketplaceAccount = AccountFilters[0];

        await base.InitializeAsync();
    }

    partial void OnSelectedMarketplaceAccountChanged(MarketplaceAccountFilterItem? value)
    {
        if (!_isConstructing)
        {
            _ = RefreshDataAsync();
        }
    }
}
