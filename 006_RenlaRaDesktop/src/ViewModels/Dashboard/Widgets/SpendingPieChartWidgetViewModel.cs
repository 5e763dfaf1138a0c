/*
 * Loads transactions for the chosen date range through MediatR and keeps only negative amounts
 * whose category is not "[Transfer]". It rolls each category up to the text before its first colon
 * and turns the six largest totals into both a donut chart and a matching list. Each load reads
 * the range set by SetDateRange and falls back to the current month when none is set. Both
 * collections are rebuilt together on the Avalonia UI thread, and one shared index picks the
 * colour for a slice and its list row, so the legend matches the chart. Without a mediator, as
 * after the design-time constructor, loading does nothing.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LiveChartsCore;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using MediatR;
using RenlaRa.Application.Common.Models;
using RenlaRa.Application.Transactions.Queries.SearchTransactions;
using SkiaSharp;
using System.Collections.ObjectModel;

namespace RenlaRa.Desktop.ViewModels.Dashboard.Widgets;

/// <summary>
/// Pie chart widget showing spending breakdown by category.
/// </summary>
public partial class SpendingPieChartWidgetViewModel : ViewModelBase
{
    /// <summary>
    /// Hex colours assigned in rank order. At most six categories are loaded, so only the first six
    /// are used and the modulo never wraps.
    /// </summary>
    private static readonly string[] CategoryColors =
    [
        "#3B82F6", // Blue
        "#10B981", // Emerald
        "#F59E0B", // Amber
        "#EF4444", // Red
        "#8B5CF6", // Violet
        "#EC4899", // Pink
        "#14B8A6", // Teal
        "#F97316", // Orange
        "#6366F1", // Indigo
        "#64748B"  // Slate
    ];

    /// <summary>
    /// Null only after the parameterless constructor, and in that case LoadDataAsync returns at
    /// once.
    /// </summary>
    private readonly IMediator? _mediator;
    /// <summary>
    /// Stays null until SetDateRange is called. Each load reads it again, so a new range takes
    /// effect on the next LoadDataAsync.
    /// </summary>
    private DateRange? _dateRange;

    [ObservableProperty]
    private bool _isExpanded = true;

    [ObservableProperty]
    private decimal _totalSpending;

    /// <summary>
    /// Rows that mirror ChartSeries one to one, in the same descending order and with the same
    /// colours.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<SpendingCategoryItem> _topCategories = [];

    /// <summary>
    /// Chart series for the pie chart.
    /// </summary>
    public ObservableCollection<ISeries> ChartSeries { get; } = [];

    /// <summary>
    /// Creates the pie chart widget with required dependencies.
    /// </summary>
    public SpendingPieChartWidgetViewModel(IMediator mediator)
    {
        _mediator = mediator;
    }

    /// <summary>
    /// Parameterless constructor for design-time support.
    /// </summary>
    public SpendingPieChartWidgetViewModel()
    {
        _mediator = null;
    }

    /// <summary>
    /// Only stores the range and triggers no reload, so callers must run LoadDataAsync afterwards
    /// to see the change.
    /// </summary>
    public void SetDateRange(DateRange dateRange)
    {
        _dateRange = dateRange;
    }

    [RelayCommand]
    private void ToggleExpanded()
    {
        IsExpanded = !IsExpanded;
    }

    [RelayCommand]
    public async Task LoadDataAsync()
    {
        if (_mediator is null) return;

        IsLoading = true;
        ClearError();

        try
        {
            var dateRange = _dateRange ?? DateRange.ThisMonth();

            // Get spending by category - only top-level categories (sub-categories roll up)
            var result = await _mediator.Send(new SearchTransactionsQuery(
                null, dateRange, null, null, null, null, null, null, null, true,
                null, false, false, false, false, null, null, false, false, 1, 5000));

            // Group by transaction's category
            // Exclude transfers as they're internal movements, not spending
            var expensesByCategory = result.Items
                .Where(t => t.Amount < 0 && t.CategoryName != "[Transfer]")
                .GroupBy(t => GetTopLevelCategory(t.CategoryName ?? "Uncategorized"))
                .Select(g => new
                {
                    Category = g.Key,
                    Amount = Math.Abs(g.Sum(t => t.Amount))
                })
                .OrderByDescending(c => c.Amount)
                .Take(6) // Top 6 categories for cleaner donut chart
                .ToList();

            // The total is summed after Take, so it covers only the shown categories and
            // percentages are shares of that shown total. For example, sums of 300 and 100 give
            // 400, which yields 75.0 and 25.0.
            var totalSpending = expensesByCategory.Sum(c => c.Amount);
            TotalSpending = totalSpending;

            // Update on UI thread
            await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
            {
                // Both collections are cleared inside the same dispatcher call that refills them,
                // so the chart and list never show different loads.
                ChartSeries.Clear();
                TopCategories.Clear();

                var index = 0;
                foreach (var cat in expensesByCategory)
                {
                    // The share is rounded to one decimal place. The zero guard only matters when
                    // the list is empty, because every group sum is negative and becomes positive
                    // after Math.Abs.
                    var percentage = totalSpending > 0 ? Math.Round(cat.Amount / totalSpending * 100, 1) : 0;
                    var color = CategoryColors[index % CategoryColors.Length];

                    TopCategories.Add(new SpendingCategoryItem
                    {
                        Category = cat.Category,
                        Amount = cat.Amount,
                        Percentage = percentage,
                        Color = color
                    });

                    // Each category becomes its own single-value series, so each slice gets its
                    // own fill and name. InnerRadius makes the ring shape, and DataLabelsSize 0
                    // hides the slice labels.
                    ChartSeries.Add(new PieSeries<decimal>
                    {
                        Values = [cat.Amount],
                        Name = cat.Category,
                        Fill = new SolidColorPaint(SKColor.Parse(color)),
                        InnerRadius = 60,
                        OuterRadiusOffset = 0,
                        DataLabelsSize = 0,
                        HoverPushout = 5
                    });

                    index++;
                }
            });
        }
        catch (Exception ex)
        {
            // If the failure comes before the dispatcher call, both collections keep what the
            // previous load put in them.
            SetError(ex.Message);
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Gets the top-level category for rollup. E.g., "Food:Dining" -> "Food"
    /// </summary>
    private static string GetTopLevelCategory(string category)
    {
        // CategoryName is never null here because the caller substitutes "Uncategorized". An empty
        // name still lands here, which merges empty names with missing ones.
        if (string.IsNullOrEmpty(category)) return "Uncategorized";

        var colonIndex = category.IndexOf(':');
        // Because the check is > 0, a leading colon such as ":Dining" keeps the whole string. A
        // name without a colon is returned unchanged, and "A:B:C" gives "A".
        return colonIndex > 0 ? category[..colonIndex] : category;
    }
}

/// <summary>
/// Represents a spending category item with amount and percentage.
/// </summary>
public partial class SpendingCategoryItem : ObservableObject
{
    [ObservableProperty]
    private string _category = string.Empty;

    [ObservableProperty]
    private decimal _amount;

    [ObservableProperty]
    private decimal _percentage;

    [ObservableProperty]
    private string _color = string.Empty;
}
