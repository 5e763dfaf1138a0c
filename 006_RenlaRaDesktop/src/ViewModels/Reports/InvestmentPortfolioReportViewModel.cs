/*
 * Loads an investment portfolio report through MediatR for one account or for all accounts, copies
 * each returned holding into a bindable row, and publishes the portfolio totals. It overrides
 * hooks of ReportViewModelBase. LoadReportDataAsync fills Holdings and the totals, the sort
 * overrides reorder Holdings, and GeneratePdfBytes builds document data from the current rows and
 * totals. Date range, business type and tag filters are hidden, since the query here receives only
 * an account id. The day-change totals shown on screen are not passed into the PDF data.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using MediatR;
using RenlaRa.Application.Investments.Queries.GetInvestmentPortfolioReport;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.Services.Reporting.Documents;

namespace RenlaRa.Desktop.ViewModels.Reports;

public partial class InvestmentPortfolioReportViewModel : ReportViewModelBase
{
    [ObservableProperty]
    private decimal _totalMarketValue;

    [ObservableProperty]
    private decimal _totalCostBasis;

    [ObservableProperty]
    private decimal _totalGainLoss;

    [ObservableProperty]
    private decimal _totalGainLossPercent;

    [ObservableProperty]
    private decimal _totalDayChange;

    [ObservableProperty]
    private decimal _totalDayChangePercent;

    public override bool ShowDateRangeFilter => false;

    public override bool ShowBusinessTypeFilter => false;

    public override bool ShowTagFilter => false;

    /// <summary>
    /// Zero counts as a gain. Nothing raises this automatically when TotalGainLoss changes, so it
    /// is raised by hand after loading.
    /// </summary>
    public bool IsTotalGainPositive => TotalGainLoss >= 0;

    public bool IsTotalDayChangePositive => TotalDayChange >= 0;

    public ObservableCollection<PortfolioHoldingRowViewModel> Holdings { get; } = new();

    public InvestmentPortfolioReportViewModel(
        IMediator mediator,
        INavigationService? navigationService = null,
        ICacheInvalidationService? cacheInvalidationService = null)
        : base(mediator, navigationService: navigationService, cacheInvalidationService: cacheInvalidationService)
    {
        ReportTitle = "Investment Portfolio";
    }

    protected override async Task LoadReportDataAsync()
    {
        // The query gets null both for the All Accounts entry and when no account is selected, and
        // otherwise gets the selected account's Id.
        var accountId = SelectedAccount?.IsAllAccounts == true ? null : SelectedAccount?.Id;

        var result = await Mediator.Send(new GetInvestmentPortfolioReportQuery(accountId));

        // Clearing happens after the await, so the old rows stay visible until the new result
        // arrives, and a reload replaces rows instead of appending to them.
        Holdings.Clear();

        foreach (var dto in result.Holdings)
        {
            Holdings.Add(new PortfolioHoldingRowViewModel
            {
                Symbol = dto.Symbol,
                Name = dto.Name,
                SecurityType = dto.SecurityType,
                AccountName = dto.AccountName,
                Shares = dto.Shares,
                PricePerShare = dto.PricePerShare,
                MarketValue = dto.MarketValue,
                CostBasis = dto.CostBasis,
                GainLoss = dto.GainLoss,
                GainLossPercent = dto.GainLossPercent,
                DayChange = dto.DayChange,
                DayChangePercent = dto.DayChangePercent
            });
        }

        TotalMarketValue = result.TotalMarketValue;
        TotalCostBasis = result.TotalCostBasis;
        TotalGainLoss = result.TotalGainLoss;
        TotalGainLossPercent = result.TotalGainLossPercent;
        TotalDayChange = result.TotalDayChange;
        TotalDayChangePercent = result.TotalDayChangePercent;
        // HasData depends only on the row count, so a result with no holdings reports no data even
        // if its totals are nonzero.
        HasData = Holdings.Count > 0;

        if (!HasData)
        {
            NoDataMessage = "No investment holdings found. Add holdings in the Investments section to see your portfolio.";
        }

        // These computed flags have no generated change notification tied to their source totals,
        // so without these calls, bindings would keep showing the previous sign.
        OnPropertyChanged(nameof(IsTotalGainPositive));
        OnPropertyChanged(nameof(IsTotalDayChangePositive));
    }

    protected override void ApplyCurrentSort()
    {
        // Maps the sort column name to a row value. Columns not listed here, such as GainLoss,
        // SecurityType or DayChange, return a null key. The last argument gives the fallback
        // order, with the largest market value first.
        SortCollection(Holdings, SortColumn, SortAscending,
            (item, col) => col switch
            {
                "Symbol" => item.Symbol,
                "Name" => item.Name,
                "AccountName" => item.AccountName,
                "Shares" => item.Shares,
                "PricePerShare" => item.PricePerShare,
                "MarketValue" => item.MarketValue,
                "CostBasis" => item.CostBasis,
                "GainLossPercent" => item.GainLossPercent,
                _ => null
            },
            items => items.OrderByDescending(x => x.MarketValue));
    }

    protected override void RestoreDefaultSort()
    {
        // Passes no column and a key selector that always returns null, which leaves the
        // descending MarketValue order as the result.
        SortCollection(Holdings, null, true,
            (_, _) => null,
            items => items.OrderByDescending(x => x.MarketValue));
    }

    protected override byte[] GeneratePdfBytes()
    {
        // Rows are copied in their current displayed order. Day change values are not included in
        // the copy.
        var data = new InvestmentPortfolioReportData
        {
            Title = ReportTitle,
            TotalMarketValue = TotalMarketValue,
            TotalCostBasis = TotalCostBasis,
            TotalGainLoss = TotalGainLoss,
            TotalGainLossPercent = TotalGainLossPercent,
            Holdings = Holdings.Select(h => new PortfolioHoldingData
            {
                Symbol = h.Symbol,
                Name = h.Name,
                SecurityType = h.SecurityType,
                AccountName = h.AccountName,
                Shares = h.Shares,
                PricePerShare = h.PricePerShare,
                MarketValue = h.MarketValue,
                CostBasis = h.CostBasis,
                GainLoss = h.GainLoss,
                GainLossPercent = h.GainLossPercent
            }).ToList()
        };

        var doc = new InvestmentPortfolioReportDocument(data, ReportCompanyName);
        return doc.GeneratePdf();
    }

    /// <summary>
    /// Landscape orientation fits the wide holdings table, which has about ten columns.
    /// </summary>
    protected override PageOrientation GetDefaultPrintOrientation() => PageOrientation.Landscape;

    protected override void UpdateReportSubtitle()
    {
        // The portfolio is a snapshot in time rather than a date range, so the subtitle shows
        // today's date, with the month name formatted by the current culture.
        ReportSubtitle = $"As of {DateTime.Today:MMMM d, yyyy}";
    }
}

public partial class PortfolioHoldingRowViewModel : ViewModelBase
{
    [ObservableProperty]
    private string _symbol = string.Empty;

    [ObservableProperty]
    private string _name = string.Empty;

    [ObservableProperty]
    private string _securityType = string.Empty;

    [ObservableProperty]
    private string _accountName = string.Empty;

    [ObservableProperty]
    private decimal _shares;

    [ObservableProperty]
    private decimal _pricePerShare;

    [ObservableProperty]
    private decimal _marketValue;

    [ObservableProperty]
    private decimal _costBasis;

    [ObservableProperty]
    private decimal _gainLoss;

    [ObservableProperty]
    private decimal _gainLossPercent;

    /// <summary>
    /// Null means the holding has no day change value. HasDayChange exposes this so the view can
    /// hide the cell.
    /// </summary>
    [ObservableProperty]
    private decimal? _dayChange;

    [ObservableProperty]
    private decimal? _dayChangePercent;

    /// <summary>
    /// Computed each time it is read, and a zero gain counts as positive, as it does for the
    /// portfolio total.
    /// </summary>
    public bool IsGainPositive => GainLoss >= 0;
    public bool HasDayChange => DayChange.HasValue;
}
