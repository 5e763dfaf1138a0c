/*
 * Builds an asset allocation report from a portfolio summary fetched through MediatR. It fills a
 * table of rows and a pie chart with one slice per asset type. LoadReportDataAsync rebuilds both
 * collections together, pairing each row with its slice through a shared palette color. Sorting,
 * PDF export and the subtitle are overrides of the base report. The PDF is built from the current
 * rows, so it follows whatever order Allocations holds at export time.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using LiveChartsCore;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using MediatR;
using RenlaRa.Application.Investments.Queries.GetPortfolioSummary;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.Services.Reporting.Documents;
using SkiaSharp;

namespace RenlaRa.Desktop.ViewModels.Reports;

/// <summary>
/// Report showing portfolio asset allocation breakdown by type.
/// </summary>
public partial class AssetAllocationReportViewModel : ReportViewModelBase
{
    /// <summary>
    /// Colors are picked by position, so past ten types they repeat: the eleventh type gets index
    /// 10 % 10 = 0, the same color as the first.
    /// </summary>
    private static readonly string[] AllocationColors =
    [
        "#3B82F6", "#10B981", "#F59E0B", "#EF4444", "#8B5CF6",
        "#EC4899", "#06B6D4", "#84CC16", "#F97316", "#6366F1"
    ];

    [ObservableProperty]
    private decimal _totalPortfolioValue;

    [ObservableProperty]
    private int _holdingsCount;

    /// <summary>
    /// The summary query takes no parameters, so these filters would have no effect on the data and
    /// are hidden.
    /// </summary>
    public override bool ShowDateRangeFilter => false;
    public override bool ShowBusinessTypeFilter => false;
    public override bool ShowTagFilter => false;

    public ObservableCollection<AllocationRowViewModel> Allocations { get; } = [];
    public ObservableCollection<ISeries> ChartSeries { get; } = [];

    public AssetAllocationReportViewModel(
        IMediator mediator,
        INavigationService? navigationService = null,
        IDesktopSettingsService? settingsService = null,
        ICacheInvalidationService? cacheInvalidationService = null)
        : base(mediator, navigationService, settingsService, cacheInvalidationService)
    {
        ReportTitle = "Asset Allocation";
        HasGraph = true;
    }

    protected override async Task LoadReportDataAsync()
    {
        var summary = await Mediator.Send(new GetPortfolioSummaryQuery());

        // Both collections are cleared first so a reload replaces the previous rows and slices
        // instead of appending to them.
        Allocations.Clear();
        ChartSeries.Clear();

        TotalPortfolioValue = summary.TotalValue;
        HoldingsCount = summary.HoldingsCount;

        var pieSeries = new List<PieSeries<decimal>>();
        int colorIndex = 0;

        foreach (var alloc in summary.AssetAllocation)
        {
            // The row and the slice get the same color string, so a row's Color matches its slice
            // in the chart.
            var color = AllocationColors[colorIndex % AllocationColors.Length];

            Allocations.Add(new AllocationRowViewModel
            {
                TypeName = alloc.TypeName,
                Value = alloc.Value,
                Percentage = alloc.Percentage,
                Color = color
            });

            // Each slice is its own series holding one value. The label shows the query's
            // percentage with one decimal (12.345 becomes 12.3%), not a share the chart computes.
            // The lambda captures this iteration's alloc.
            pieSeries.Add(new PieSeries<decimal>
            {
                Values = [alloc.Value],
                Name = alloc.TypeName,
                Fill = new SolidColorPaint(SKColor.Parse(color)),
                DataLabelsSize = 12,
                DataLabelsPosition = PolarLabelsPosition.Outer,
                DataLabelsFormatter = _ => $"{alloc.Percentage:F1}%"
            });

            colorIndex++;
        }

        foreach (var series in pieSeries)
        {
            ChartSeries.Add(series);
        }

        // HasData is judged from the rows alone, so an empty AssetAllocation shows the message
        // below.
        HasData = Allocations.Count > 0;

        if (!HasData)
        {
            NoDataMessage = "No investment holdings found. Add holdings in the Investments section to see your asset allocation.";
        }
    }

    protected override void ApplyCurrentSort()
    {
        // Unknown column names map to null. The last argument orders by Value descending, the same
        // ordering RestoreDefaultSort uses.
        SortCollection(Allocations, SortColumn, SortAscending,
            (item, col) => col switch
            {
                "TypeName" => item.TypeName,
                "Value" => item.Value,
                "Percentage" => item.Percentage,
                _ => null
            },
            items => items.OrderByDescending(x => x.Value));
    }

    protected override void RestoreDefaultSort()
    {
        // With no column and a key selector that always returns null, only the Value-descending
        // ordering carries meaning.
        SortCollection(Allocations, null, true, (_, _) => null,
            items => items.OrderByDescending(x => x.Value));
    }

    protected override byte[] GeneratePdfBytes()
    {
        // Rows are copied in their current displayed order, without Color, since the document data
        // has no field for it.
        var doc = new AssetAllocationReportDocument(new AssetAllocationReportData
        {
            Title = ReportTitle,
            TotalPortfolioValue = TotalPortfolioValue,
            HoldingsCount = HoldingsCount,
            Allocations = Allocations.Select(a => new AllocationData
            {
                TypeName = a.TypeName,
                Value = a.Value,
                Percentage = a.Percentage
            }).ToList()
        }, ReportCompanyName);
        return doc.GeneratePdf();
    }

    protected override void UpdateReportSubtitle()
    {
        // Uses today's local date because the summary reflects holdings at load time. The month
        // name follows the current culture.
        ReportSubtitle = $"As of {DateTime.Today:MMMM d, yyyy}";
    }
}

/// <summary>
/// View model for a single asset allocation row.
/// </summary>
public partial class AllocationRowViewModel : ViewModelBase
{
    /// <summary>
    /// Row fields are copied from one allocation entry. Color holds a hex string from the palette.
    /// </summary>
    [ObservableProperty]
    private string _typeName = string.Empty;

    [ObservableProperty]
    private decimal _value;

    [ObservableProperty]
    private decimal _percentage;

    [ObservableProperty]
    private string _color = string.Empty;
}
