/*
 * Loads a fee-trends report for the base class's date range and selected account filter through
 * MediatR, then exposes its summary and monthly rows for binding, sorting and PDF export.
 * LoadReportDataAsync refills MonthlyTrends and discards any saved default order. ApplyCurrentSort
 * saves the load order once, before the first sort, and rebuilds the same collection in the chosen
 * order. RestoreDefaultSort puts that saved order back. GeneratePdfBytes turns the summary and the
 * rows, in their current order, into document data.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using MediatR;
using RenlaRa.Application.Marketplace.DTOs;
using RenlaRa.Application.Marketplace.Queries.GetFeeTrendsReport;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.Services.Reporting.Documents;

namespace RenlaRa.Desktop.ViewModels.Reports;

public partial class MarketplaceFeeTrendsReportViewModel : MarketplaceReportViewModelBase
{
    [ObservableProperty] private FeeTrendsReportDto? _feeTrendsReport;
    [ObservableProperty] private FeeTrendSummaryDto? _summary;

    public ObservableCollection<MonthlyFeeTrendDto> MonthlyTrends { get; } = [];

    public MarketplaceFeeTrendsReportViewModel(
        IMediator mediator,
        RenlaRa.Desktop.Services.INavigationService? navigationService = null,
        RenlaRa.Desktop.Services.IDesktopSettingsService? settingsService = null,
        RenlaRa.Desktop.Services.ICacheInvalidationService? cacheInvalidationService = null)
        : base(mediator, navigationService, settingsService, cacheInvalidationService)
    {
        ReportTitle = "Fee Trends";
    }

    /// <summary>
    /// Rows in the order the query returned them, saved at the first sort; null means no sort has
    /// run since the last load.
    /// </summary>
    private List<MonthlyFeeTrendDto>? _defaultOrder;

    protected override async Task LoadReportDataAsync()
    {
        // Time of day is dropped, so the query covers whole days.
        var start = DateOnly.FromDateTime(StartDate);
        var end = DateOnly.FromDateTime(EndDate);

        var report = await Mediator.Send(new GetFeeTrendsReportQuery(start, end, GetSelectedAccountFilter()));

        FeeTrendsReport = report;
        Summary = report.Summary;

        // The collection is cleared and refilled rather than replaced because the property has
        // only a getter, so bound views keep the same instance.
        MonthlyTrends.Clear();
        foreach (var month in report.Months)
        {
            MonthlyTrends.Add(month);
        }
        // Reset so a saved order from earlier data is never restored over newly loaded rows.
        _defaultOrder = null;

        HasData = MonthlyTrends.Count > 0;
    }

    protected override void ApplyCurrentSort()
    {
        // An empty SortColumn means no column is chosen, and an empty list has nothing to reorder.
        if (string.IsNullOrEmpty(SortColumn) || MonthlyTrends.Count == 0)
        {
            return;
        }

        // ??= saves the order only once, so later sorts don't overwrite it with an already sorted
        // order.
        _defaultOrder ??= MonthlyTrends.ToList();

        // Column names must match exactly; an unknown name gives null, and the list is left as it
        // is.
        var sorted = SortColumn switch
        {
            "Label" => SortAscending ? MonthlyTrends.OrderBy(m => m.Label) : MonthlyTrends.OrderByDescending(m => m.Label),
            "GrossSales" => SortAscending ? MonthlyTrends.OrderBy(m => m.GrossSales) : MonthlyTrends.OrderByDescending(m => m.GrossSales),
            "ReferralFees" => SortAscending ? MonthlyTrends.OrderBy(m => m.ReferralFees) : MonthlyTrends.OrderByDescending(m => m.ReferralFees),
            "FulfillmentFees" => SortAscending ? MonthlyTrends.OrderBy(m => m.FulfillmentFees) : MonthlyTrends.OrderByDescending(m => m.FulfillmentFees),
            "AdvertisingFees" => SortAscending ? MonthlyTrends.OrderBy(m => m.AdvertisingFees) : MonthlyTrends.OrderByDescending(m => m.AdvertisingFees),
            "StorageFees" => SortAscending ? MonthlyTrends.OrderBy(m => m.StorageFees) : MonthlyTrends.OrderByDescending(m => m.StorageFees),
            "OtherFees" => SortAscending ? MonthlyTrends.OrderBy(m => m.OtherFees) : MonthlyTrends.OrderByDescending(m => m.OtherFees),
            "TotalFees" => SortAscending ? MonthlyTrends.OrderBy(m => m.TotalFees) : MonthlyTrends.OrderByDescending(m => m.TotalFees),
            "FeePercentOfGross" => SortAscending ? MonthlyTrends.OrderBy(m => m.FeePercentOfGross) : MonthlyTrends.OrderByDescending(m => m.FeePercentOfGross),
            "NetProfit" => SortAscending ? MonthlyTrends.OrderBy(m => m.NetProfit) : MonthlyTrends.OrderByDescending(m => m.NetProfit),
            "MarginPercent" => SortAscending ? MonthlyTrends.OrderBy(m => m.MarginPercent) : MonthlyTrends.OrderByDescending(m => m.MarginPercent),
            _ => null
        };

        if (sorted == null) return;

        // ToList reads the rows before Clear, because OrderBy reads MonthlyTrends lazily and would
        // find an empty list after clearing.
        var result = sorted.ToList();
        MonthlyTrends.Clear();
        foreach (var item in result)
        {
            MonthlyTrends.Add(item);
        }
    }

    protected override void RestoreDefaultSort()
    {
        base.RestoreDefaultSort();
        // With no saved order, no sort has run since the load, so the rows are already in their
        // default order.
        if (_defaultOrder != null)
        {
            MonthlyTrends.Clear();
            foreach (var item in _defaultOrder)
            {
                MonthlyTrends.Add(item);
            }
        }
    }

    protected override byte[]? GeneratePdfBytes()
    {
        // Returns null when there is no summary or no rows to print.
        if (Summary == null || MonthlyTrends.Count == 0) return null;

        // Rows keep the current on-screen order, so a sorted table is exported sorted.
        var months = MonthlyTrends.Select(m => new FeeTrendsMonthlyRowData
        {
            Label = m.Label,
            GrossSales = m.GrossSales,
            ReferralFees = m.ReferralFees,
            FulfillmentFees = m.FulfillmentFees,
            AdvertisingFees = m.AdvertisingFees,
            StorageFees = m.StorageFees,
            OtherFees = m.OtherFees,
            TotalFees = m.TotalFees,
            FeePercentOfGross = m.FeePercentOfGross,
            NetProfit = m.NetProfit,
            MarginPercent = m.MarginPercent,
            TotalFeesDelta = m.TotalFeesDelta,
            TotalFeesDeltaPercent = m.TotalFeesDeltaPercent
        }).ToList();

        var data = new MarketplaceFeeTrendsMonthlyReportData
        {
            PeriodLabel = ReportSubtitle,
            AvgMonthlyFees = Summary.AvgMonthlyFees,
            AvgFeePercent = Summary.AvgFeePercent,
            TotalFees = Summary.TotalFees,
            TotalGrossSales = Summary.TotalGrossSales,
            OverallFeePercent = Summary.OverallFeePercent,
            MonthCount = Summary.MonthCount,
            Months = months
        };

        // The subtitle and company name come from the base class.
        var doc = new MarketplaceFeeTrendsMonthlyReportDocument(data, ReportCompanyName);
        return doc.GeneratePdf();
    }
}
