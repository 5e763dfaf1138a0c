using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LiveChartsCore;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using MediatR;
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Application.Accounts.Queries.GetAccountBalanceSummary;
using SkiaSharp;

namespace RenlaRa.Desktop.ViewModels.Dashboard.Widgets;

/// <summary>
/// ViewModel for the Net Worth dashboard widget.
/// Loads account balance summary and prepares category breakdown.
/// </summary>
public partial class NetWorthWidgetViewModel : ViewModelBase
{
    private readonly IMediator _mediator;

    private const string TrendColor = "#3B82F6";
    private const string TrendFillColor = "#3B82F633";

    [ObservableProperty]
    private bool _isExpanded = true;

    [ObservableProperty]
    private decimal _currentNetWorth;

    /// <summary>Total assets across all accounts.</summary>
    [ObservableProperty]
    private decimal _totalAssets;

    /// <summary>Total liabilities across all accounts.</summary>
    [ObservableProperty]
    private decimal _totalLiabilities;

    [ObservableProperty]
    private decimal _changeAmount;

    [ObservableProperty]
    private decimal _changePercentage;

    /// <summary>Per-category breakdown of assets, liabilities, and net.</summary>
    public ObservableCollection<NetWorthCategoryViewModel> Categories { get; } = new();

    /// <summary>Approximate net worth trend values for the expanded chart view.</summary>
    [ObservableProperty]
    private decimal[] _sparklineData = Array.Empty<decimal>();

    /// <summary>LiveCharts series for the net worth trend chart.</summary>
    [ObservableProperty]
    private ISeries[] _chartSeries = Array.Empty<ISeries>();

    /// <summary>Chart X-axis configuration (hidden for minimalist design).</summary>
    public ObservableCollection<Axis> XAxes { get; } = new()
    {
        new Axis()
    };

    /// <summary>Chart Y-axis configuration (hidden for minimalist design).</summary>
    public ObservableCollection<Axis> YAxes { get; } = new()
    {
        new Axis()
    };

    /// <summary>Creates the widget with the mediator used to load data.</summary>
    public NetWorthWidgetViewModel(IMediator mediator)
    {
        _mediator = mediator;
        InitializeAxes();
    }

    /// <summary>Design-time only constructor.</summary>
    public NetWorthWidgetViewModel()
    {
        _mediator = null!;
        InitializeAxes();
    }

    private void InitializeAxes()
    {
        // The axes are replaced rather than edited so that both are hidden with no separator lines
        // from the start.
        XAxes[0] = new Axis { ShowSeparatorLines = false, IsVisible = false };
        YAxes[0] = new Axis { ShowSeparatorLines = false, IsVisible = false };
    }

    [RelayCommand]
    private void ToggleExpanded()
    {
        IsExpanded = !IsExpanded;
    }

    [RelayCommand]
    public async Task LoadDataAsync()
    {
        // The design-time constructor leaves the mediator null, so loading is skipped there.
        if (_mediator == null) return;

        IsLoading = true;
        ClearError();

        try
        {
            var summary = await _mediator.Send(new GetAccountBalanceSummaryQuery());

            CurrentNetWorth = summary.NetWorth;
            TotalAssets = summary.TotalAssets;
            TotalLiabilities = summary.TotalLiabilities;

            // Populate category breakdown
            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                Categories.Clear();
                foreach (var cat in summary.CategoryBreakdown)
                {
                    Categories.Add(new NetWorthCategoryViewModel
                    {
                        Category = cat.Category,
                        Assets = cat.Assets,
                        Liabilities = cat.Liabilities,
                        AccountCount = cat.AccountCount,
                        Icon = cat.Icon,
                        Color = cat.Color
                    });
                }
            });

            var sparkline = GenerateSparklineData(summary.NetWorth, 12);
            SparklineData = sparkline;

            // Compute change metrics from sparkline data (approximate from first to last)
            if (sparkline.Length >= 2)
            {
                var first = sparkline[0];
                var last = sparkline[^1];
                ChangeAmount = last - first;
                // Dividing by the absolute first value keeps the sign of the percentage matching
                // the direction of change when net worth is negative. Example: going from -200 to
                // -100 gives +50.0.
                ChangePercentage = first != 0 ? Math.Round((last - first) / Math.Abs(first) * 100, 1) : 0;
            }
            else
            {
                ChangeAmount = 0;
                ChangePercentage = 0;
            }

            // With no points there is no series, so the chart stays empty instead of drawing a
            // zero-length line.
            ChartSeries = sparkline.Length > 0
                ? new ISeries[]
                {
                    new LineSeries<decimal>
                    {
                        Values = sparkline,
                        Fill = new SolidColorPaint(SKColor.Parse(TrendFillColor)),
                        Stroke = new SolidColorPaint(SKColor.Parse(TrendColor)) { StrokeThickness = 2 },
                        GeometrySize = 0,
                        LineSmoothness = 0.3,
                        EnableNullSplitting = false
                    }
                }
                : Array.Empty<ISeries>();
        }
        catch (Exception ex)
        {
            SetError(ex.Message);
        }
        finally
        {
            // Runs whether the load succeeds or fails, so the busy state is always released.
            IsLoading = false;
        }
    }

    private static decimal[] GenerateSparklineData(decimal currentValue, int points)
    {
        // Zero gets a flat line. Otherwise base and range would both be zero and the result would
        // still be flat, so returning early skips the random noise.
        if (currentValue == 0)
        {
            return Enumerable.Repeat(0m, points).ToArray();
        }

        // The fixed seed makes every load produce the same curve for the same net worth, so the
        // chart does not jitter between refreshes.
        var random = new Random(42);
        // The line climbs from 90% of the current value to the current value. Example: 1000 gives
        // a base of 900 and a range of 100, so point 6 of 12 is about 900 + 100 * 6/11, or roughly
        // 954.5, before noise.
        var baseValue = currentValue * 0.9m;
        var range = currentValue - baseValue;

        var data = new decimal[points];
        for (int i = 0; i < points; i++)
        {
            // This assumes points is at least 2. With points = 1 the divisor is zero and decimal
            // division throws.
            var trend = (decimal)i / (points - 1);
            var value = baseValue + range * trend;
            // The noise is at most ±1.5% of the current value. For 1000 that is ±15 around each
            // trend point.
            var noise = (decimal)(random.NextDouble() - 0.5) * 0.03m * currentValue;
            data[i] = Math.Round(value + noise, 2);
        }

        // This overwrites the noisy last point so the line always ends exactly at today's value.
        data[^1] = currentValue;
        return data;
    }
}

/// <summary>
/// ViewModel for a single category within the net worth breakdown.
/// </summary>
public class NetWorthCategoryViewModel
{
    /// <summary>Category name (e.g., "Cash & Banking", "Credit Cards").</summary>
    public string Category { get; init; } = string.Empty;

    /// <summary>Total assets in this category.</summary>
    public decimal Assets { get; init; }

    /// <summary>Total liabilities in this category.</summary>
    public decimal Liabilities { get; init; }

    /// <summary>Net value (Assets - Liabilities).</summary>
    public decimal Net => Assets - Liabilities;

    /// <summary>Number of accounts in this category.</summary>
    public int AccountCount { get; init; }

    /// <summary>Icon name for UI rendering.</summary>
    public string Icon { get; init; } = string.Empty;

    /// <summary>Semantic color key for theming.</summary>
    public string Color { get; init; } = string.Empty;
}
