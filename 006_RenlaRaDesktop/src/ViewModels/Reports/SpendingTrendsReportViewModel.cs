/*
 * Builds a monthly spending-trends report. LoadReportDataAsync takes the base class's filtered
 * transactions, keeps only expenses and sums them per calendar month and per top-level category.
 * It then fills the bound row collection, the summary properties and the chart series.
 * BuildChartData reads MonthlyRows, so it runs after the rows are rebuilt and while they are still
 * in date order. The transactions from the last load stay cached for the month drilldown. CSV
 * export is written here from the current rows; other formats go to the base class, which uses
 * GeneratePdfBytes for the PDF.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LiveChartsCore;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Drawing;
using LiveChartsCore.SkiaSharpView.Painting;
using MediatR;
using RenlaRa.Application.Transactions.DTOs;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.Services.Reporting;
using RenlaRa.Desktop.Services.Reporting.Documents;
using SkiaSharp;
using System.Text;
using RenlaRa.Application.Export.Models;

namespace RenlaRa.Desktop.ViewModels.Reports;

public partial class SpendingTrendsReportViewModel : ReportViewModelBase
{
    /// <summary>
    /// Colours for the category lines, picked by category index modulo the array length; with at
    /// most five top categories only the first five are reached.
    /// </summary>
    private static readonly string[] LineColors =
    [
        "#3B82F6",
        "#10B981",
        "#F59E0B",
        "#EF4444",
        "#8B5CF6",
        "#EC4899",
        "#06B6D4",
        "#84CC16",
        "#F97316",
        "#6366F1"
    ];

    /// <summary>
    /// Colour of the Total line, which is drawn thicker and with a faint fill so it stands apart
    /// from the category lines.
    /// </summary>
    private const string TotalLineColor = "#374151";

    public ObservableCollection<MonthlySpendingRow> MonthlyRows { get; } = [];
    public ObservableCollection<string> TopCategoryNames { get; } = [];
    public ObservableCollection<ISeries> ChartSeries { get; } = [];
    /// <summary>
    /// Placeholder axis; BuildChartData clears this collection and adds the axis that carries the
    /// month labels.
    /// </summary>
    public ObservableCollection<Axis> XAxes { get; } = [new Axis()];
    public ObservableCollection<Axis> YAxes { get; } = [new Axis()];

    /// <summary>
    /// Holds the split-expanded transactions of the last load, so DrilldownMonth can filter them
    /// without another query. It stays empty until the first load.
    /// </summary>
    private IReadOnlyList<TransactionListItemDto> _cachedTransactions = [];

    [ObservableProperty]
    private decimal _totalSpending;

    [ObservableProperty]
    private decimal _monthlyAverage;

    [ObservableProperty]
    private string _highestMonth = string.Empty;

    [ObservableProperty]
    private string _lowestMonth = string.Empty;

    public SpendingTrendsReportViewModel(IMediator mediator, INavigationService? navigationService = null, IDesktopSettingsService? settingsService = null, ICacheInvalidationService? cacheInvalidationService = null)
        : base(mediator, navigationService, settingsService, cacheInvalidationService)
    {
        ReportTitle = "Spending Trends";
        HasGraph = true;
        InitializeAxes();
    }

    private void InitializeAxes()
    {
        // Replaces the placeholder in place, so the bound collection keeps exactly one axis. Ticks
        // are shown as whole currency amounts, and MinLimit 0 keeps the baseline at zero.
        YAxes[0] = new Axis
        {
            Labeler = value => value.ToString("C0"),
            MinLimit = 0
        };
    }

    protected override async Task LoadReportDataAsync()
    {
        // The expanded list feeds both the grouping below and the drilldown cache, so the two see
        // the same items.
        var transactions = RenlaRa.Desktop.ViewModels.Reports.ReportViewModelBase.ExpandSplitsForReporting(await GetFilteredTransactionsAsync());
        _cachedTransactions = transactions;

        var expenses = transactions.Where(IsExpenseTransaction).ToList();

        // Group by year/month and top-level category
        var grouped = expenses
            .GroupBy(t => new { t.Date.Year, t.Date.Month, Category = GetTopLevelCategory(t.CategoryName) ?? "Uncategorized" })
            .Select(g => new { g.Key.Year, g.Key.Month, g.Key.Category, Amount = g.Sum(t => -t.Amount) })
            .ToList();

        // Determine top 5 categories by total spend
        var topCategories = grouped
            .GroupBy(x => x.Category)
            .Select(g => new { Category = g.Key, Total = g.Sum(x => x.Amount) })
            .OrderByDescending(g => g.Total)
            .Take(5)
            .Select(g => g.Category)
            .ToList();

        // Month totals come from all expenses, not only the top categories, and negating Amount
        // turns a stored -45.00 into 45.00 of spending. Sorting by year and then month makes the
        // rows chronological, which the change calculation depends on.
        var monthlyDataItems = expenses
            .GroupBy(t => new { t.Date.Year, t.Date.Month })
            .Select(g => new { g.Key.Year, g.Key.Month, Total = g.Sum(t => -t.Amount) })
            .OrderBy(g => g.Year)
            .ThenBy(g => g.Month)
            .ToList();

        // Cleared before refilling so a reload replaces the rows instead of appending to them.
        MonthlyRows.Clear();
        TopCategoryNames.Clear();

        // Track previous total for change calculation
        decimal? previousTotal = null;

        // topCategories holds at most five names, highest total first, and "Uncategorized" can be
        // one of them.
        foreach (var name in topCategories)
        {
            TopCategoryNames.Add(name);
        }

        foreach (var month in monthlyDataItems)
        {
            var monthDate = new DateTime(month.Year, month.Month, 1);

            var categoryAmounts = new List<CategoryAmount>();
            foreach (var catName in topCategories)
            {
                // A top category with no spending in this month sums to 0, so every row carries
                // one amount per top category, in topCategories order.
                var catAmount = grouped
                    .Where(x => x.Year == month.Year && x.Month == month.Month && x.Category == catName)
                    .Sum(x => x.Amount);
                categoryAmounts.Add(new CategoryAmount
                {
                    Name = catName,
                    Amount = catAmount
                });
            }

            // Example: previous 200, current 150 gives (150 - 200) / 200 * 100 = -25, and because
            // spending fell the change counts as positive. When there is no earlier month, or its
            // total was zero, the change stays 0.
            decimal changePercent = 0;
            bool isPositive = false;
            if (previousTotal.HasValue && previousTotal != 0)
            {
                changePercent = ((month.Total - previousTotal.Value) / previousTotal.Value) * 100;
                isPositive = changePercent <= 0; // positive if spending decreased
            }

            // The first month gets change 0 and is flagged positive. A month after a zero total
            // gets change 0 and is flagged not positive.
            MonthlyRows.Add(new MonthlySpendingRow
            {
                MonthLabel = monthDate.ToString("MMM yyyy"),
                Year = month.Year,
                Month = month.Month,
                TotalAmount = month.Total,
                ChangePercent = previousTotal.HasValue ? changePercent : 0,
                IsChangePositive = previousTotal.HasValue ? isPositive : true,
                CategoryAmounts = categoryAmounts
            });

            // Set after the row is added, so the next month compares against this one.
            previousTotal = month.Total;
        }

        // Calculate summary
        TotalSpending = monthlyDataItems.Sum(m => m.Total);
        // Averages only over months that have expenses, because months without expenses have no
        // entry. For example, 900 over 3 months gives 300.
        MonthlyAverage = monthlyDataItems.Count > 0
            ? TotalSpending / monthlyDataItems.Count
            : 0;

        if (monthlyDataItems.Count > 0)
        {
            // OrderBy is stable, so when totals tie the earliest month in date order wins.
            var highest = monthlyDataItems.OrderByDescending(m => m.Total).First();
            var lowest = monthlyDataItems.OrderBy(m => m.Total).First();

            HighestMonth = $"{new DateTime(highest.Year, highest.Month, 1):MMM yyyy} ({highest.Total:C})";
            LowestMonth = $"{new DateTime(lowest.Year, lowest.Month, 1):MMM yyyy} ({lowest.Total:C})";
        }
        else
        {
            // Shown when the filtered range has no expenses.
            HighestMonth = "N/A";
            LowestMonth = "N/A";
        }

        // Runs before the default sort is restored, while MonthlyRows is still in the order it was
        // built.
        BuildChartData(topCategories);

        RestoreDefaultSort();
    }

    protected override void RestoreDefaultSort()
    {
        // "Month" matches the first case in ApplyCurrentSort.
        SortColumn = "Month";
        SortAscending = true;
    }

    protected override void ApplyCurrentSort()
    {
        if (string.IsNullOrEmpty(SortColumn) || MonthlyRows.Count == 0)
        {
            return;
        }

        // An unrecognised column yields null, which leaves the current order unchanged.
        List<MonthlySpendingRow>? sorted = SortColumn switch
        {
            "Month" => SortAscending
                ? MonthlyRows.OrderBy(x => x.Year).ThenBy(x => x.Month).ToList()
                : MonthlyRows.OrderByDescending(x => x.Year).ThenByDescending(x => x.Month).ToList(),
            "TotalAmount" => SortAscending
                ? MonthlyRows.OrderBy(x => x.TotalAmount).ToList()
                : MonthlyRows.OrderByDescending(x => x.TotalAmount).ToList(),
            "ChangePercent" => SortAscending
                ? MonthlyRows.OrderBy(x => x.ChangePercent).ToList()
                : MonthlyRows.OrderByDescending(x => x.ChangePercent).ToList(),
            _ => null
        };

        if (sorted != null)
        {
            // The sorted list is built in full first because the collection is then cleared and
            // refilled, and each change raises a notification for the view.
            MonthlyRows.Clear();
            foreach (var item in sorted)
            {
                MonthlyRows.Add(item);
            }
        }
    }

    private void BuildChartData(List<string> topCategories)
    {
        ChartSeries.Clear();
        XAxes.Clear();

        var monthLabels = new List<string>();
        var allMonths = MonthlyRows.ToList();

        foreach (var row in allMonths)
        {
            // Labels carry only the month abbreviation, so a range that spans years repeats names.
            monthLabels.Add(new DateTime(row.Year, row.Month, 1).ToString("MMM"));
        }

        // Create line series for each top category
        for (int catIdx = 0; catIdx < topCategories.Count; catIdx++)
        {
            var catName = topCategories[catIdx];
            var color = LineColors[catIdx % LineColors.Length];

            var values = new List<decimal>();
            foreach (var row in allMonths)
            {
                // Looked up by name; a missing entry plots as 0, so every series has one value per
                // month.
                var catAmount = row.CategoryAmounts.FirstOrDefault(c => c.Name == catName);
                values.Add(catAmount?.Amount ?? 0);
            }

            // Fill is null so category lines stay unfilled, with white-centred point markers.
            ChartSeries.Add(new LineSeries<decimal>
            {
                Name = catName,
                Values = values,
                Stroke = new SolidColorPaint(SKColor.Parse(color)) { StrokeThickness = 2 },
                Fill = null,
                GeometrySize = 6,
                GeometryStroke = new SolidColorPaint(SKColor.Parse(color)) { StrokeThickness = 2 },
                GeometryFill = new SolidColorPaint(SKColors.White)
            });
        }

        // Add total spending line (darker color, thicker)
        var totalValues = allMonths.Select(r => r.TotalAmount).ToList();
        // WithAlpha(20) out of 255 gives the Total line a faint area fill under it.
        ChartSeries.Add(new LineSeries<decimal>
        {
            Name = "Total",
            Values = totalValues,
            Stroke = new SolidColorPaint(SKColor.Parse(TotalLineColor)) { StrokeThickness = 3 },
            Fill = new SolidColorPaint(SKColor.Parse(TotalLineColor).WithAlpha(20)),
            GeometrySize = 8,
            GeometryStroke = new SolidColorPaint(SKColor.Parse(TotalLineColor)) { StrokeThickness = 2 },
            GeometryFill = new SolidColorPaint(SKColors.White)
        });

        // The labels line up by index with every series' values, because all of them were built
        // from allMonths in the same order.
        XAxes.Add(new Axis
        {
            Labels = monthLabels,
            LabelsRotation = 0
        });
    }

    [RelayCommand]
    private void DrilldownMonth(MonthlySpendingRow? row)
    {
        // The command parameter can be null, and then nothing is shown.
        if (row == null)
        {
            return;
        }

        var monthStart = new DateOnly(row.Year, row.Month, 1);
        // Start of the next month minus one day gives the last day, such as the 29th for February
        // in a leap year. Both bounds are inclusive below.
        var monthEnd = monthStart.AddMonths(1).AddDays(-1);

        // Uses the cached list, so it reflects the last load. The Select stays lazy and is handed
        // on as a query, and AccountName is left empty.
        var drilldownItems = _cachedTransactions
            .Where(t => IsExpenseTransaction(t) && t.Date >= monthStart && t.Date <= monthEnd)
            .OrderBy(t => t.Date)
            .Select(t => new TransactionDrilldownItem
            {
                TransactionId = t.Id,
                Date = t.Date.ToDateTime(TimeOnly.MinValue),
                Payee = t.PayeeDisplayName ?? string.Empty,
                Category = t.CategoryName ?? "Uncategorized",
                Amount = t.Amount,
                AccountName = string.Empty
            });

        ShowTransactionDrilldown($"Spending - {row.MonthLabel}", drilldownItems);
    }

    private static string? GetTopLevelCategory(string? category)
    {
        if (string.IsNullOrEmpty(category))
        {
            return null;
        }

        // "Groceries:Produce" gives "Groceries". A name with no colon, or one that starts with a
        // colon, is returned whole.
        var colonIndex = category.IndexOf(':');
        return colonIndex > 0 ? category[..colonIndex] : category;
    }

    protected override async Task PerformExportAsync(ExportFormat format)
    {
        // The summary lines come before the table, with amounts as plain two-decimal numbers and
        // no currency symbol.
        if (format == ExportFormat.Csv)
        {
            var sb = new StringBuilder();
            sb.AppendLine("Spending Trends Report");
            sb.AppendLine($"{StartDate:MMM d, yyyy} - {EndDate:MMM d, yyyy}");
            sb.AppendLine();
            sb.AppendLine($"Total Spending,{TotalSpending:F2}");
            sb.AppendLine($"Monthly Average,{MonthlyAverage:F2}");
            sb.AppendLine();

            // Build CSV header with top category names
            var header = new List<string> { "Month", "Total", "Change %" };
            foreach (var cat in TopCategoryNames)
            {
                // Category names are quoted so a comma inside a name does not split the column.
                header.Add("\"" + cat + "\"");
            }
            sb.AppendLine(string.Join(",", header));

            foreach (var item in MonthlyRows)
            {
                // Columns follow the header order. The change keeps one decimal plus a percent
                // sign, such as "-25.0%", and rows are written in the current sort order.
                var line = new List<string>
                {
                    "\"" + item.MonthLabel + "\"",
                    item.TotalAmount.ToString("F2"),
                    item.ChangePercent.ToString("F1") + "%"
                };
                foreach (var cat in TopCategoryNames)
                {
                    var catAmount = item.CategoryAmounts.FirstOrDefault(c => c.Name == cat);
                    line.Add((catAmount?.Amount ?? 0).ToString("F2"));
                }
                sb.AppendLine(string.Join(",", line));
            }
            await SaveCsvAsync(sb.ToString());
            return;
        }

        // Every format other than CSV is handled by the base class.
        await base.PerformExportAsync(format);
    }

    protected override byte[] GeneratePdfBytes()
    {
        // The PDF receives only the label, total and change for each month; the per-category
        // amounts are not passed.
        var data = new SpendingTrendsReportData
        {
            Title = ReportTitle,
            StartDate = StartDate,
            EndDate = EndDate,
            TotalSpending = TotalSpending,
            MonthlyAverage = MonthlyAverage,
            MonthlyRows = MonthlyRows.Select(r => new SpendingTrendsMonthData
            {
                MonthLabel = r.MonthLabel,
                TotalAmount = r.TotalAmount,
                ChangePercent = r.ChangePercent
            }).ToList()
        };

        var document = new SpendingTrendsReportDocument(data, ReportCompanyName);
        return document.GeneratePdf();
    }
}
