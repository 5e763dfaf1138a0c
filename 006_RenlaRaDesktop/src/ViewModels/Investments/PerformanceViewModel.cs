/*
 * Loads per-holding and combined profit-and-loss history for a chosen date range through a
 * mediator query, then turns it into summary figures and LiveCharts line series. Navigation and
 * the range command both run LoadDataAsync, which caches the result, fills the summary properties
 * and then calls RebuildChart. The three display toggles only redraw from that cached result and
 * never query again. Each holding's line is laid onto the combined series' dates, carrying its
 * last known value forward, so every series has exactly one value per x-axis slot.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LiveChartsCore;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Investments.DTOs;
using RenlaRa.Application.Investments.Queries.GetHoldingsPnlHistory;
using RenlaRa.Desktop.Services;
using SkiaSharp;
using System.Collections.ObjectModel;

namespace RenlaRa.Desktop.ViewModels.Investments;

public partial class PerformanceViewModel : ViewModelBase, INavigationAware
{
    private readonly IMediator _mediator;

    /// <summary>
    /// Last query result, kept so the display toggles can redraw without another query; it stays
    /// null until the first load succeeds.
    /// </summary>
    private HoldingPnlHistoryResult? _cachedResult;

    /// <summary>
    /// Holdings pick a color by index modulo the ten entries, so the eleventh holding reuses the
    /// first color.
    /// </summary>
    private static readonly string[] LineColors =
    [
        "#3B82F6", "#10B981", "#F59E0B", "#EF4444", "#8B5CF6",
        "#EC4899", "#06B6D4", "#84CC16", "#F97316", "#6366F1"
    ];

    private const string TotalLineColor = "#9CA3AF";

    [ObservableProperty]
    private decimal _currentPnl;

    [ObservableProperty]
    private decimal _currentPnlPercent;

    [ObservableProperty]
    private decimal _totalCostBasis;

    [ObservableProperty]
    private decimal _peakPnl;

    [ObservableProperty]
    private DateTime _peakPnlDate;

    [ObservableProperty]
    private decimal _troughPnl;

    [ObservableProperty]
    private DateTime _troughPnlDate;

    [ObservableProperty]
    private bool _hasData;

    /// <summary>
    /// These flags are computed from SelectedRange, so they raise no change events of their own;
    /// NotifyRangeSelectionChanged has to raise them after the range changes.
    /// </summary>
    public bool Is1MSelected => SelectedRange == "1M";
    public bool Is3MSelected => SelectedRange == "3M";
    public bool Is6MSelected => SelectedRange == "6M";
    public bool Is1YSelected => SelectedRange == "1Y";
    public bool IsYTDSelected => SelectedRange == "YTD";
    public bool IsAllSelected => SelectedRange == "All";

    /// <summary>
    /// Zero P&amp;L counts as a gain. Both flags are raised by hand in LoadDataAsync after
    /// CurrentPnl is set.
    /// </summary>
    public bool HasGain => CurrentPnl >= 0;
    public bool HasLoss => CurrentPnl < 0;

    public ObservableCollection<ISeries> ChartSeries { get; } = [];

    public ObservableCollection<Axis> XAxes { get; } =
    [
        new Axis()
    ];

    public ObservableCollection<Axis> YAxes { get; } =
    [
        new Axis()
    ];

    [ObservableProperty]
    private bool _showIndividualLines = true;

    [ObservableProperty]
    private bool _showCombinedLine = true;

    [ObservableProperty]
    private bool _showDollarAmount = true;

    [ObservableProperty]
    private string _selectedRange = "1Y";

    public string[] RangeOptions { get; } =
    [
        "1M",
        "3M",
        "6M",
        "1Y",
        "YTD",
        "All"
    ];

    public PerformanceViewModel(
        IMediator mediator,
        ILogger<PerformanceViewModel>? logger = null)
    {
        _mediator = mediator;
        Logger = logger;

        // Starts with currency labels, which match the default ShowDollarAmount of true.
        InitializeAxes();
    }

    private void InitializeAxes()
    {
        YAxes[0] = new Axis
        {
            Labeler = value => value.ToString("C0"),
            MinLimit = null
        };
    }

    public void OnNavigatedTo(object? parameter)
    {
        // The returned task is discarded, so LoadDataAsync has to catch and report its own
        // failures.
        _ = LoadDataAsync();
    }

    public void OnNavigatedFrom()
    {
    }

    [RelayCommand]
    private async Task SelectRange(string range)
    {
        // The range must be stored before loading, because LoadDataAsync reads SelectedRange to
        // compute the start date.
        SelectedRange = range;
        NotifyRangeSelectionChanged();
        await LoadDataAsync();
    }

    private void NotifyRangeSelectionChanged()
    {
        OnPropertyChanged(nameof(Is1MSelected));
        OnPropertyChanged(nameof(Is3MSelected));
        OnPropertyChanged(nameof(Is6MSelected));
        OnPropertyChanged(nameof(Is1YSelected));
        OnPropertyChanged(nameof(IsYTDSelected));
        OnPropertyChanged(nameof(IsAllSelected));
    }

    private void UpdateYAxisLabeler()
    {
        if (YAxes.Count > 0)
        {
            // The axis is replaced rather than edited, and setting a collection element raises a
            // change the chart can observe; in percent mode 12.345 is labeled "12.3%".
            YAxes[0] = new Axis
            {
                Labeler = ShowDollarAmount ? value => value.ToString("C0") : value => value.ToString("F1") + "%",
                MinLimit = null
            };
        }
    }

    private async Task LoadDataAsync()
    {
        IsLoading = true;
        ClearError();

        try
        {
            // A null start date, from "All", leaves the query without a lower bound.
            DateTime? fromDate = ComputeFromDate(SelectedRange);

            GetHoldingsPnlHistoryQuery query = new()
            {
                FromDate = fromDate,
                ToDate = DateTime.UtcNow
            };

            HoldingPnlHistoryResult result = await _mediator.Send(query);
            _cachedResult = result;

            // HasData depends only on holding count. When it is false or Summary is null, the
            // summary properties keep their previous values.
            HasData = _cachedResult.HoldingSeries.Count > 0;

            if (HasData && _cachedResult.Summary is not null)
            {
                CurrentPnl = _cachedResult.Summary.CurrentTotalPnl;
                CurrentPnlPercent = _cachedResult.Summary.CurrentTotalPnlPercent;
                TotalCostBasis = _cachedResult.Summary.TotalCostBasis;
                PeakPnl = _cachedResult.Summary.PeakPnl;
                PeakPnlDate = _cachedResult.Summary.PeakPnlDate;
                TroughPnl = _cachedResult.Summary.TroughPnl;
                TroughPnlDate = _cachedResult.Summary.TroughPnlDate;

                OnPropertyChanged(nameof(HasGain));
                OnPropertyChanged(nameof(HasLoss));
            }

            // This has to run after HasData is set, because RebuildChart checks it.
            RebuildChart();
        }
        catch (Exception ex)
        {
            Logger?.LogError(ex, "Failed to load P&L history");
            SetError($"Failed to load performance data: {ex.Message}");
            HasData = false;
        }
        finally
        {
            IsLoading = false;
        }
    }

    private void RebuildChart()
    {
        ChartSeries.Clear();

        // With no data, the series stay cleared and the x axis is reset to a blank one, so no
        // stale labels remain.
        if (_cachedResult is null || !HasData)
        {
            if (XAxes.Count > 0)
            {
                XAxes[0] = new Axis();
            }
            return;
        }

        // The combined series' dates form the shared x grid, and the combined line's values map
        // one-to-one onto it.
        List<DateTime> dateGrid = _cachedResult.CombinedSeries.Select(dp => dp.Date).ToList();
        if (dateGrid.Count == 0)
        {
            if (XAxes.Count > 0)
            {
                XAxes[0] = new Axis();
            }
            return;
        }

        if (ShowIndividualLines)
        {
            for (int i = 0; i < _cachedResult.HoldingSeries.Count; i++)
            {
                HoldingPnlSeriesDto holding = _cachedResult.HoldingSeries[i];
                string color = LineColors[i % LineColors.Length];
                // Holding values are matched to the grid by exact date and forward-filled; dates
                // where a holding has no value become gaps.
                double?[] values = AlignToDateGrid(holding.DataPoints, dateGrid, ShowDollarAmount);

                ChartSeries.Add(new LineSeries<double?>
                {
                    Name = holding.Symbol,
                    Values = values,
                    Stroke = new SolidColorPaint(SKColor.Parse(color)) { StrokeThickness = 2 },
                    Fill = null,
                    GeometrySize = 0,
                    LineSmoothness = 0.3,
                });
            }
        }

        if (ShowCombinedLine && _cachedResult.CombinedSeries.Count > 0)
        {
            double?[] combinedValues = _cachedResult.CombinedSeries
                .Select(dp => (double?)(ShowDollarAmount ? dp.PnlAmount : dp.PnlPercent))
                .ToArray();

            ChartSeries.Add(new LineSeries<double?>
            {
                Name = "Total",
                Values = combinedValues,
                Stroke = new SolidColorPaint(SKColor.Parse(TotalLineColor)) { StrokeThickness = 3 },
                Fill = null,
                GeometrySize = 0,
                LineSmoothness = 0.3,
            });
        }

        // Labels are thinned to roughly twelve: 365 dates give an interval of 30, so indexes 0,
        // 30, 60 and onward are shown. With fewer than 24 dates the interval is 1 and every label
        // is shown.
        List<string> allLabels = dateGrid.Select(d => d.ToString("MMM dd")).ToList();
        int labelInterval = Math.Max(1, allLabels.Count / 12);
        List<string> maskedLabels = new();
        for (int i = 0; i < allLabels.Count; i++)
        {
            maskedLabels.Add(i % labelInterval == 0 ? allLabels[i] : string.Empty);
        }

        // XAxes starts with one element, so the Add branch runs only if the collection has been
        // emptied.
        if (XAxes.Count > 0)
        {
            XAxes[0] = new Axis
            {
                Labels = maskedLabels,
                LabelsRotation = 45,
            };
        }
        else
        {
            XAxes.Add(new Axis
            {
                Labels = maskedLabels,
                LabelsRotation = 45,
            });
        }
    }

    private static double?[] AlignToDateGrid(
        IReadOnlyList<PnlDataPointDto> dataPoints,
        List<DateTime> dateGrid,
        bool useDollarAmount)
    {
        // ToDictionary throws if two points share a Date. Lookup needs the exact DateTime, time of
        // day included.
        Dictionary<DateTime, PnlDataPointDto> lookup = dataPoints.ToDictionary(dp => dp.Date);
        double?[] aligned = new double?[dateGrid.Count];
        double? lastValue = null;

        for (int i = 0; i < dateGrid.Count; i++)
        {
            // Example: grid [d1, d2, d3] with a point only at d2 yields [null, v2, v2]. Grid dates
            // before a holding's first point stay null.
            if (lookup.TryGetValue(dateGrid[i], out PnlDataPointDto? dp))
            {
                lastValue = (double)(useDollarAmount ? dp.PnlAmount : dp.PnlPercent);
            }

            aligned[i] = lastValue;
        }

        return aligned;
    }

    /// <summary>
    /// An unrecognized range falls back to one year. AddMonths clamps to the month's end, so March
    /// 31 minus one month gives the last day of February.
    /// </summary>
    private static DateTime? ComputeFromDate(string range)
    {
        DateTime today = DateTime.Today;

        return range switch
        {
            "1M" => today.AddMonths(-1),
            "3M" => today.AddMonths(-3),
            "6M" => today.AddMonths(-6),
            "1Y" => today.AddYears(-1),
            "YTD" => new DateTime(today.Year, 1, 1),
            "All" => null,
            _ => today.AddYears(-1)
        };
    }

    /// <summary>
    /// Toggling redraws from the cache only, with no new query.
    /// </summary>
    partial void OnShowIndividualLinesChanged(bool value)
    {
        RebuildChart();
    }

    partial void OnShowCombinedLineChanged(bool value)
    {
        RebuildChart();
    }

    /// <summary>
    /// The labeler is swapped before the rebuild so the axis format matches the dollar or percent
    /// values being drawn.
    /// </summary>
    partial void OnShowDollarAmountChanged(bool value)
    {
        UpdateYAxisLabeler();
        RebuildChart();
    }
}
