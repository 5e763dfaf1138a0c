/*
 * Builds a cash flow report from the filtered transactions. It totals income and expenses, groups
 * them by top-level category, sums cash-type account balances for the day before the period and
 * for its last day, and charts monthly income against expenses. LoadReportDataAsync fills every
 * observable property and collection. Sorting, drilldown and export then read those collections
 * and the cached expanded transactions, so they reflect the most recent load. Drilldown reuses the
 * grouping's category fallbacks so its rows match the line item clicked. CSV export is written
 * here, other formats go to the base class, and GeneratePdfBytes packs the same state into a PDF
 * document.
 */
using System.Collections.ObjectModel;
using System.Text;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Accounts.Queries.GetAccountBalancesAsOfDate;
using RenlaRa.Application.Accounts.Services;
using RenlaRa.Application.Transactions.DTOs;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.Services.Reporting;
using RenlaRa.Desktop.Services.Reporting.Documents;
using LiveChartsCore;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using RenlaRa.Application.Export.Models;

namespace RenlaRa.Desktop.ViewModels.Reports;

public partial class CashFlowReportViewModel : ReportViewModelBase
{
    /// <summary>
    /// Hex colours for the two chart column fills, parsed with SKColor.Parse in BuildChartData.
    /// </summary>
    private const string IncomeColor = "#10B981";
    private const string ExpenseColor = "#EF4444";
    private ILogger? _logger;

    /// <summary>
    /// Resolves the logger on first use and keeps it. If resolution throws, the exception is
    /// swallowed and null is returned, so the reconciliation warning is silently skipped.
    /// </summary>
    private ILogger? GetOrCreateLogger()
    {
        if (_logger != null)
        {
            return _logger;
        }

        try
        {
            _logger = App.GetService<ILoggerFactory>()?.CreateLogger<CashFlowReportViewModel>();
        }
        catch
        {
        }

        return _logger;
    }

    /// <summary>
    /// Holds the split-expanded rows from the last load so drilldown filters exactly the set that
    /// produced the totals. It is empty before any load.
    /// </summary>
    private IReadOnlyList<TransactionListItemDto> _cachedTransactions = Array.Empty<TransactionListItemDto>();

    [ObservableProperty]
    private decimal _startingBalance;

    [ObservableProperty]
    private decimal _endingBalance;

    [ObservableProperty]
    private decimal _totalIncome;

    [ObservableProperty]
    private decimal _totalExpenses;

    [ObservableProperty]
    private decimal _netCashFlow;

    /// <summary>
    /// Zero counts as positive.
    /// </summary>
    [ObservableProperty]
    private bool _isNetPositive;

    [ObservableProperty]
    private string _periodLabel = string.Empty;

    public ObservableCollection<CashFlowLineItemViewModel> IncomeItems { get; } = new();
    public ObservableCollection<CashFlowLineItemViewModel> ExpenseItems { get; } = new();
    public ObservableCollection<ISeries> ChartSeries { get; } = new();
    /// <summary>
    /// Each axis collection starts with one placeholder so that index 0 exists when InitializeAxes
    /// replaces the Y axis.
    /// </summary>
    public ObservableCollection<Axis> XAxes { get; } = new() { new Axis() };
    public ObservableCollection<Axis> YAxes { get; } = new() { new Axis() };

    public CashFlowReportViewModel(MediatR.IMediator mediator, INavigationService? navigationService = null, IDesktopSettingsService? settingsService = null, ICacheInvalidationService? cacheInvalidationService = null)
        : base(mediator, navigationService, settingsService, cacheInvalidationService)
    {
        ReportTitle = "Cash Flow";
        HasGraph = true;

        InitializeAxes();
    }

    private void InitializeAxes()
    {
        // Labels show whole currency units, and the axis floor is fixed at zero.
        YAxes[0] = new Axis
        {
            Labeler = value => value.ToString("C0"),
            MinLimit = 0
        };
    }

    protected override async Task LoadReportDataAsync()
    {
        // Splits are expanded first, so totals, category groups, the chart and drilldown all work
        // on the same rows.
        var allExpanded = ExpandSplitsForReporting(await GetFilteredTransactionsAsync());
        _cachedTransactions = allExpanded;

        var filteredTransactions = allExpanded.ToList();

        // Calculate income and expenses
        TotalIncome = filteredTransactions.Where(IsIncomeTransaction).Sum(t => t.Amount);
        // Expense amounts are negated so the total reads as a positive figure where those amounts
        // are negative: amounts -40 and -60 give 100, and net cash flow is income minus that.
        TotalExpenses = filteredTransactions.Where(IsExpenseTransaction).Sum(t => -t.Amount);
        NetCashFlow = TotalIncome - TotalExpenses;
        IsNetPositive = NetCashFlow >= 0;

        // Cash flow starting balance is balance as-of StartDate - 1 day
        // (so balance before period = balance as of day before period start)
        var periodStart = DateOnly.FromDateTime(StartDate);
        var periodEnd = DateOnly.FromDateTime(EndDate);
        // A period starting on the first of a month therefore takes its opening balance as of the
        // last day of the previous month.
        var dayBeforeStart = periodStart.AddDays(-1);

        // The two balance queries are awaited one after the other, and each result is read through
        // its Values collection.
        var startingBalances = await Mediator.Send(new GetAccountBalancesAsOfDateQuery(dayBeforeStart));
        var endingBalances = await Mediator.Send(new GetAccountBalancesAsOfDateQuery(periodEnd));

        // Only accounts whose type string exactly equals one of these names count toward either
        // balance. Any other type is left out of both sums.
        var cashAccountTypes = new[] { "Checking", "Savings", "Cash", "MoneyMarket" };
        StartingBalance = startingBalances.Values
            .Where(a => cashAccountTypes.Contains(a.AccountType))
            .Sum(a => a.BalanceAsOfDate);
        EndingBalance = endingBalances.Values
            .Where(a => cashAccountTypes.Contains(a.AccountType))
            .Sum(a => a.BalanceAsOfDate);

        // Reconciliation: ending balance should equal starting balance + net cash flow
        var expectedEnding = StartingBalance + NetCashFlow;
        // The tolerance is one cent, and a mismatch is only logged while the figures are kept.
        // Starting 1000 plus net 250 expects 1250, so an ending balance of 1249.98 differs by 0.02
        // and logs a warning.
        if (Math.Abs(EndingBalance - expectedEnding) > 0.01m)
        {
            GetOrCreateLogger()?.LogWarning(
                "Cash flow reconciliation mismatch: Expected {Expected}, Got {Actual}",
                expectedEnding, EndingBalance);
        }

        // Build period label
        PeriodLabel = GetPeriodLabel();

        // Group income by category
        var incomeGroups = filteredTransactions
            .Where(IsIncomeTransaction)
            .GroupBy(t => GetTopLevelCategory(t.CategoryName) ?? "Other Income")
            .Select(g => new { Category = g.Key, Amount = g.Sum(t => t.Amount) })
            .OrderByDescending(g => g.Amount)
            .ToList();

        // Group expenses by category
        var expenseGroups = filteredTransactions
            .Where(IsExpenseTransaction)
            .GroupBy(t => GetTopLevelCategory(t.CategoryName) ?? "Other")
            .Select(g => new { Category = g.Key, Amount = g.Sum(t => -t.Amount) })
            .OrderByDescending(g => g.Amount)
            .ToList();

        // Populate collections
        IncomeItems.Clear();
        ExpenseItems.Clear();

        foreach (var item in incomeGroups)
        {
            IncomeItems.Add(new CashFlowLineItemViewModel
            {
                Category = item.Category,
                Amount = item.Amount,
                IsIncome = true
            });
        }

        foreach (var item in expenseGroups)
        {
            ExpenseItems.Add(new CashFlowLineItemViewModel
            {
                Category = item.Category,
                Amount = item.Amount,
                IsIncome = false
            });
        }

        // Build combined chart data
        BuildChartData(filteredTransactions);

        // Reset sort to amount descending
        RestoreDefaultSort();
    }

    protected override void RestoreDefaultSort()
    {
        SortColumn = "Amount";
        SortAscending = false;
    }

    protected override void ApplyCurrentSort()
    {
        // With no sort column, the current order is left alone.
        if (string.IsNullOrEmpty(SortColumn))
        {
            return;
        }

        ApplySortToCollection(IncomeItems);
        ApplySortToCollection(ExpenseItems);
    }

    private void ApplySortToCollection(ObservableCollection<CashFlowLineItemViewModel> collection)
    {
        if (collection.Count == 0)
        {
            return;
        }

        // An unrecognised column yields null, and the collection keeps its order.
        List<CashFlowLineItemViewModel>? sorted = SortColumn switch
        {
            "Category" => SortAscending ? collection.OrderBy(x => x.Category).ToList() : collection.OrderByDescending(x => x.Category).ToList(),
            "Amount" => SortAscending ? collection.OrderBy(x => x.Amount).ToList() : collection.OrderByDescending(x => x.Amount).ToList(),
            _ => null
        };

        if (sorted != null)
        {
            // Clearing and refilling keeps the same collection instance that the view is bound to.
            collection.Clear();
            foreach (var item in sorted)
            {
                collection.Add(item);
            }
        }
    }

    private void BuildChartData(List<TransactionListItemDto> filteredTransactions)
    {
        // Only the X axis is rebuilt. The Y axis set up in InitializeAxes stays in place.
        ChartSeries.Clear();
        XAxes.Clear();

        // Monthly income vs expenses data
        var monthlyData = filteredTransactions
            .GroupBy(t => new { t.Date.Year, t.Date.Month })
            .Select(g => new
            {
                g.Key.Year,
                g.Key.Month,
                Income = g.Where(IsIncomeTransaction).Sum(t => t.Amount),
                Expenses = g.Where(IsExpenseTransaction).Sum(t => -t.Amount)
            })
            .OrderBy(g => g.Year)
            .ThenBy(g => g.Month)
            .ToList();

        var incomeValues = new List<decimal>();
        var expenseValues = new List<decimal>();
        var labels = new List<string>();

        foreach (var m in monthlyData)
        {
            // Day 1 only makes the date valid for formatting. Labels carry no year, so a period
            // spanning two Januaries shows "Jan" twice.
            var monthName = new DateTime(m.Year, m.Month, 1).ToString("MMM");
            labels.Add(monthName);
            incomeValues.Add(m.Income);
            expenseValues.Add(m.Expenses);
        }

        // Income series
        ChartSeries.Add(new ColumnSeries<decimal>
        {
            Name = "Income",
            Values = incomeValues,
            Fill = new SolidColorPaint(SkiaSharp.SKColor.Parse(IncomeColor)),
            MaxBarWidth = 30
        });

        // Expense series
        ChartSeries.Add(new ColumnSeries<decimal>
        {
            Name = "Expenses",
            Values = expenseValues,
            Fill = new SolidColorPaint(SkiaSharp.SKColor.Parse(ExpenseColor)),
            MaxBarWidth = 30
        });

        // Labels line up by index with the income and expense values built in the same loop.
        XAxes.Add(new Axis
        {
            Labels = labels,
            LabelsRotation = 0
        });
    }

    [RelayCommand]
    private void DrilldownCategory(CashFlowLineItemViewModel row)
    {
        if (row is null)
        {
            return;
        }

        var categoryName = row.Category;
        // Rows are matched with the same income or expense test and the same fallback names used
        // in LoadReportDataAsync, so the listed rows add up to the clicked line's amount. They are
        // sorted oldest first.
        var drilldownTransactions = _cachedTransactions
            .Where(t => row.IsIncome
                ? IsIncomeTransaction(t) && (GetTopLevelCategory(t.CategoryName) ?? "Other Income") == categoryName
                : IsExpenseTransaction(t) && (GetTopLevelCategory(t.CategoryName) ?? "Other") == categoryName)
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

        var typeLabel = row.IsIncome ? "Income" : "Expense";
        ShowTransactionDrilldown($"{typeLabel} - {categoryName}", drilldownTransactions);
    }


    private string GetPeriodLabel()
    {
        // A period within one calendar month shows the full month and year. Any other period shows
        // a short range with the year only on the end date.
        if (StartDate.Month == EndDate.Month && StartDate.Year == EndDate.Year)
        {
            return StartDate.ToString("MMMM yyyy");
        }
        return $"{StartDate:MMM d} - {EndDate:MMM d, yyyy}";
    }

    private static string? GetTopLevelCategory(string? category)
    {
        if (string.IsNullOrEmpty(category))
        {
            return null;
        }

        // Keeps the text before the first colon, so "Food:Groceries" becomes "Food". A name with
        // no colon, or with a leading colon (index 0), is returned whole.
        var separatorIndex = category.IndexOf(':');
        return separatorIndex > 0 ? category[..separatorIndex] : category;
    }

    protected override async Task PerformExportAsync(ExportFormat format)
    {
        // PDF format is handled by GeneratePdfBytes() override
        if (format == ExportFormat.Csv)
        {
            // The CSV lists the starting balance, each income and expense line with a quoted
            // category, the section totals, net flow and ending balance, in the current display
            // order, with amounts to two decimals.
            var csv = new StringBuilder();
            csv.AppendLine($"Cash Flow Report - {PeriodLabel}");
            csv.AppendLine();
            csv.AppendLine($"Starting Balance,{StartingBalance:F2}");
            csv.AppendLine();
            csv.AppendLine("Income");
            foreach (var item in IncomeItems)
            {
                csv.AppendLine($"\"{item.Category}\",{item.Amount:F2}");
            }
            csv.AppendLine($"Total Income,{TotalIncome:F2}");
            csv.AppendLine();
            csv.AppendLine("Expenses");
            foreach (var item in ExpenseItems)
            {
                csv.AppendLine($"\"{item.Category}\",{item.Amount:F2}");
            }
            csv.AppendLine($"Total Expenses,{TotalExpenses:F2}");
            csv.AppendLine();
            csv.AppendLine($"Net Cash Flow,{NetCashFlow:F2}");
            csv.AppendLine($"Ending Balance,{EndingBalance:F2}");
            await SaveCsvAsync(csv.ToString());
            return;
        }

        // Every format other than CSV, including PDF, goes to the base implementation.
        await base.PerformExportAsync(format);
    }

    protected override byte[] GeneratePdfBytes()
    {
        // The PDF data is taken from the current properties and collections, so it reflects the
        // last load and the items' current sort order.
        var data = new CashFlowReportData
        {
            Title = ReportTitle,
            StartDate = StartDate,
            EndDate = EndDate,
            PeriodLabel = PeriodLabel,
            StartingBalance = StartingBalance,
            EndingBalance = EndingBalance,
            IncomeItems = IncomeItems.Select(i => new ReportLineItem { Name = i.Category, CurrentAmount = i.Amount }).ToList(),
            TotalIncome = TotalIncome,
            ExpenseItems = ExpenseItems.Select(e => new ReportLineItem { Name = e.Category, CurrentAmount = e.Amount }).ToList(),
            TotalExpenses = TotalExpenses
        };
        var document = new CashFlowReportDocument(data, ReportCompanyName);
        return document.GeneratePdf();
    }
}
