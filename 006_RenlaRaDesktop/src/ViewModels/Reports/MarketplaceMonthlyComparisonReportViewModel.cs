/*
 * Shows a marketplace monthly comparison report: each month's sales, fees, refunds, shipping,
 * profit and margin, plus a year-to-date summary. LoadReportDataAsync sends a MediatR query for
 * the chosen date range and account filter, then fills the bound MonthlySnapshots collection in
 * the order the query returns. Column sorting reorders that collection in place. The first sort
 * saves the loaded order so RestoreDefaultSort can put it back. GeneratePdfBytes copies the
 * year-to-date figures and the months, in their current on-screen order, into a PDF document.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using MediatR;
using RenlaRa.Application.Marketplace.DTOs;
using RenlaRa.Application.Marketplace.Queries.GetMonthlyComparisonReport;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.Services.Reporting.Documents;

namespace RenlaRa.Desktop.ViewModels.Reports;

public partial class MarketplaceMonthlyComparisonReportViewModel : MarketplaceReportViewModelBase
{
    [ObservableProperty]
    private MonthlyComparisonReportDto? _comparisonReport;

    [ObservableProperty]
    private MonthlySnapshotDto? _yearToDate;

    public ObservableCollection<MonthlySnapshotDto> MonthlySnapshots { get; } = new();

    /// <summary>
    /// Copy of the rows in load order, taken just before the first sort; null means no sort has
    /// been applied since the last load.
    /// </summary>
    private List<MonthlySnapshotDto>? _defaultOrder;

    public MarketplaceMonthlyComparisonReportViewModel(
        IMediator mediator,
        INavigationService? navigationService = null,
        IDesktopSettingsService? settingsService = null,
        ICacheInvalidationService? cacheInvalidationService = null)
        : base(mediator, navigationService, settingsService, cacheInvalidationService)
    {
        ReportTitle = "Monthly Comparison";
    }

    protected override async Task LoadReportDataAsync()
    {
        // FromDateTime drops the time of day, so the query covers whole calendar days.
        var from = DateOnly.FromDateTime(StartDate);
        var to = DateOnly.FromDateTime(EndDate);

        var report = await Mediator.Send(new GetMonthlyComparisonReportQuery(from, to, GetSelectedAccountFilter()));

        ComparisonReport = report;
        YearToDate = report.YearToDate;

        MonthlySnapshots.Clear();
        // Cleared so the next sort captures the new load's order, not rows from an earlier range.
        _defaultOrder = null;
        foreach (var month in report.Months)
        {
            MonthlySnapshots.Add(month);
        }

        HasData = MonthlySnapshots.Count > 0;
    }

    protected override void ApplyCurrentSort()
    {
        // With no sort column or no rows, the order is left as loaded.
        if (string.IsNullOrEmpty(SortColumn) || MonthlySnapshots.Count == 0) return;

        // Saved only once, so later sorts cannot overwrite the order from the load.
        if (_defaultOrder == null)
        {
            _defaultOrder = MonthlySnapshots.ToList();
        }

        // An unrecognised column name gives null, which leaves the collection as it is. For
        // example, "NetProfit" with SortAscending false puts the month with the highest profit
        // first.
        var sorted = SortColumn switch
        {
            "Label" => SortAscending ? MonthlySnapshots.OrderBy(m => m.Label) : MonthlySnapshots.OrderByDescending(m => m.Label),
            "GrossSales" => SortAscending ? MonthlySnapshots.OrderBy(m => m.GrossSales) : MonthlySnapshots.OrderByDescending(m => m.GrossSales),
            "TotalFees" => SortAscending ? MonthlySnapshots.OrderBy(m => m.TotalFees) : MonthlySnapshots.OrderByDescending(m => m.TotalFees),
            "Refunds" => SortAscending ? MonthlySnapshots.OrderBy(m => m.Refunds) : MonthlySnapshots.OrderByDescending(m => m.Refunds),
            "ShippingCosts" => SortAscending ? MonthlySnapshots.OrderBy(m => m.ShippingCosts) : MonthlySnapshots.OrderByDescending(m => m.ShippingCosts),
            "NetProfit" => SortAscending ? MonthlySnapshots.OrderBy(m => m.NetProfit) : MonthlySnapshots.OrderByDescending(m => m.NetProfit),
            "MarginPercent" => SortAscending ? MonthlySnapshots.OrderBy(m => m.MarginPercent) : MonthlySnapshots.OrderByDescending(m => m.MarginPercent),
            "OrderCount" => SortAscending ? MonthlySnapshots.OrderBy(m => m.OrderCount) : MonthlySnapshots.OrderByDescending(m => m.OrderCount),
            "SettlementCount" => SortAscending ? MonthlySnapshots.OrderBy(m => m.SettlementCount) : MonthlySnapshots.OrderByDescending(m => m.SettlementCount),
            _ => null
        };

        if (sorted != null)
        {
            // The OrderBy query is lazy and reads MonthlySnapshots itself. It must be turned into
            // a list before Clear, or it would enumerate an empty collection.
            var sortedList = sorted.ToList();
            MonthlySnapshots.Clear();
            foreach (var m in sortedList) MonthlySnapshots.Add(m);
        }
    }

    protected override void RestoreDefaultSort()
    {
        base.RestoreDefaultSort();
        // If the rows were never sorted, they are still in load order and nothing needs restoring.
        if (_defaultOrder != null)
        {
            MonthlySnapshots.Clear();
            foreach (var m in _defaultOrder) MonthlySnapshots.Add(m);
        }
    }

    protected override byte[]? GeneratePdfBytes()
    {
        // Returning null means there is nothing to export, either because no report has loaded or
        // because it has no months.
        if (YearToDate is null || MonthlySnapshots.Count == 0) return null;

        var data = new MarketplaceMonthlyComparisonReportData
        {
            PeriodLabel = ReportSubtitle,
            YearToDate = new MarketplaceMonthlyComparisonYtdData
            {
                GrossSales = YearToDate.GrossSales,
                TotalFees = YearToDate.TotalFees,
                Refunds = YearToDate.Refunds,
                ShippingCosts = YearToDate.ShippingCosts,
                NetProfit = YearToDate.NetProfit,
                MarginPercent = YearToDate.MarginPercent,
                OrderCount = YearToDate.OrderCount,
                SettlementCount = YearToDate.SettlementCount,
            },
            Months = MonthlySnapshots.Select(m => new MarketplaceMonthlyComparisonRowData
            {
                Label = m.Label,
                GrossSales = m.GrossSales,
                TotalFees = m.TotalFees,
                Refunds = m.Refunds,
                ShippingCosts = m.ShippingCosts,
                NetProfit = m.NetProfit,
                MarginPercent = m.MarginPercent,
                OrderCount = m.OrderCount,
                SettlementCount = m.SettlementCount,
                GrossSalesDeltaPercent = m.GrossSalesDeltaPercent,
                NetProfitDeltaPercent = m.NetProfitDeltaPercent,
                MarginDelta = m.MarginDelta,
            }).ToList()
        };

        var doc = new MarketplaceMonthlyComparisonReportDocument(data, ReportCompanyName);
        return doc.GeneratePdf();
    }
}
