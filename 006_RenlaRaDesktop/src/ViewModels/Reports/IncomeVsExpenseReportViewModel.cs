/*
 * Drives an income-versus-expenses report screen. LoadReportDataAsync fetches the filtered
 * transactions, expands splits and caches the result, then derives the totals, the change against
 * the preceding period of equal length, one row per month and two column series for the chart.
 * Later steps reuse that cached set without fetching again: the month drilldown, the Detail and
 * Transactions trees built when the view mode changes, and the PDF data. Sorting rearranges the
 * monthly rows in place, and the CSV export and the summary PDF follow that order. The option
 * selections write through to enum properties, which drive column visibility and how much of the
 * tree the PDF includes.
 */
using System.Collections.ObjectModel;
using System.Text;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LiveChartsCore;
using LiveChartsCore.Painting;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using MediatR;
using RenlaRa.Application.Transactions.DTOs;
using RenlaRa.Desktop.Services.Reporting;
using RenlaRa.Desktop.Services.Reporting.Documents;
using SkiaSharp;
using RenlaRa.Application.Export.Models;

namespace RenlaRa.Desktop.ViewModels.Reports;

public partial class IncomeVsExpenseReportViewModel : ReportViewModelBase
{
    private const string IncomeColor = "#10B981";
    private const string ExpenseColor = "#EF4444";

    /// <summary>
    /// One row per calendar month that has at least one transaction in the loaded range. Months
    /// with no transactions get no row and no bar.
    /// </summary>
    public ObservableCollection<MonthlyIncomeExpenseRowViewModel> MonthlyData { get; } = [];
    public ObservableCollection<ISeries> ChartSeries { get; } = [];
    /// <summary>
    /// Starts with a placeholder axis so the chart has one before the first load.
    /// LoadReportDataAsync clears it and adds the labelled axis.
    /// </summary>
    public ObservableCollection<Axis> XAxes { get; } = [new Axis()];
    public ObservableCollection<Axis> YAxes { get; } = [new Axis()];
    /// <summary>
    /// The order matters: the constructor picks index 1 ("+ Memo") so the combo box matches the
    /// default of _transactionColumnSet.
    /// </summary>
    public ObservableCollection<TransactionColumnSetOption> TransactionColumnSetOptions { get; } =
    [
        new() { DisplayName = "Date, Payee, Amount", Value = TransactionColumnSet.DatePayeeAmount },
        new() { DisplayName = "+ Memo", Value = TransactionColumnSet.DatePayeeMemoAmount },
        new() { DisplayName = "+ Account, Memo", Value = TransactionColumnSet.DatePayeeAccountMemoAmount },
    ];

    public ObservableCollection<PdfTransactionScopeOption> PdfTransactionScopeOptions { get; } =
    [
        new() { DisplayName = "PDF: Match screen", Value = PdfTransactionScope.MatchScreen },
        new() { DisplayName = "PDF: Include all transactions", Value = PdfTransactionScope.IncludeAll },
    ];

    /// <summary>
    /// Sum of income amounts in the split-expanded set. Expenses are kept as a positive total, so
    /// NetAmount is a plain subtraction.
    /// </summary>
    [ObservableProperty]
    private decimal _totalIncome;

    [ObservableProperty]
    private decimal _totalExpenses;

    [ObservableProperty]
    private decimal _netAmount;

    [ObservableProperty]
    private bool _isNetPositive;

    /// <summary>
    /// Null when the previous period's total was zero, because there is no base to compare against.
    /// </summary>
    [ObservableProperty]
    private decimal? _incomeChangePercent;

    [ObservableProperty]
    private decimal? _expenseChangePercent;

    /// <summary>
    /// Besides raising notifications for the Show* flags, changing this through SetViewMode
    /// rebuilds MonthDetailGroups. Assigning it directly does not.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowSummary))]
    [NotifyPropertyChangedFor(nameof(ShowDetail))]
    [NotifyPropertyChangedFor(nameof(ShowTransactions))]
    [NotifyPropertyChangedFor(nameof(ShowTreeToolbar))]
    private IncomeExpenseViewMode _viewMode;

    /// <summary>
    /// Drives ShowMemoColumn and ShowAccountColumn. In Transactions mode it is also mapped into the
    /// PDF column layout.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowMemoColumn))]
    [NotifyPropertyChangedFor(nameof(ShowAccountColumn))]
    private TransactionColumnSet _transactionColumnSet = TransactionColumnSet.DatePayeeMemoAmount;

    [ObservableProperty]
    private TransactionColumnSetOption _selectedColumnSetOption;

    /// <summary>
    /// The default IncludeAll agrees with the option the constructor selects. MatchScreen limits
    /// the PDF to categories that are expanded on screen.
    /// </summary>
    [ObservableProperty]
    private PdfTransactionScope _pdfTransactionScope = PdfTransactionScope.IncludeAll;

    [ObservableProperty]
    private PdfTransactionScopeOption _selectedPdfScopeOption;

    public ObservableCollection<MonthDetailGroupViewModel> MonthDetailGroups { get; } = [];

    /// <summary>
    /// The split-expanded transactions from the last load. Drilldown, both group builders and
    /// BuildReportData read this, so they show the loaded range until the next load replaces it.
    /// </summary>
    private IReadOnlyList<TransactionListItemDto> _cachedTransactions = [];

    public IncomeVsExpenseReportViewModel(
        IMediator mediator,
        RenlaRa.Desktop.Services.INavigationService? navigationService = null,
        RenlaRa.Desktop.Services.IDesktopSettingsService? settingsService = null,
        RenlaRa.Desktop.Services.ICacheInvalidationService? cacheInvalidationService = null)
        : base(mediator, navigationService, settingsService, cacheInvalidationService)
    {
        ReportTitle = "Income vs Expenses";
        HasGraph = true;
        InitializeAxes();
        // Setting the selection runs OnSelectedColumnSetOptionChanged, which writes the same value
        // back to TransactionColumnSet.
        SelectedColumnSetOption = TransactionColumnSetOptions[1];
        // First throws if no option matches. IncludeAll is in the list above, so this lookup
        // succeeds.
        SelectedPdfScopeOption = PdfTransactionScopeOptions.First(o => o.Value == PdfTransactionScope.IncludeAll);
    }

    partial void OnSelectedColumnSetOptionChanged(TransactionColumnSetOption value)
    {
        // Skips null, which a binding can push while the selection is being cleared, so the enum
        // keeps its last real value.
        if (value != null)
        {
            TransactionColumnSet = value.Value;
        }
    }

    partial void OnSelectedPdfScopeOptionChanged(PdfTransactionScopeOption value)
    {
        if (value != null)
        {
            PdfTransactionScope = value.Value;
        }
    }

    private void InitializeAxes()
    {
        // Replaces the placeholder Y axis with one that labels values as currency without decimals
        // and starts at zero. YAxes is never cleared on reload, so this setting persists.
        YAxes[0] = new Axis
        {
            Labeler = value => value.ToString("C0"),
            MinLimit = 0
        };
    }

    protected override async Task LoadReportDataAsync()
    {
        // Splits are expanded before caching, so every total, group and drilldown below works on
        // the split lines rather than on the parent transactions.
        var rawTransactions = await GetFilteredTransactionsAsync();
        var transactions = ReportViewModelBase.ExpandSplitsForReporting(rawTransactions);
        _cachedTransactions = transactions;

        var filteredTransactions = transactions.ToList();

        TotalIncome = filteredTransactions
            .Where(ReportViewModelBase.IsIncomeTransaction)
            .Sum(t => t.Amount);

        // Each expense amount is negated, so expenses stored as negative amounts add up to a
        // positive total. For example, amounts of -200 and -50 give 250.
        TotalExpenses = filteredTransactions
            .Where(ReportViewModelBase.IsExpenseTransaction)
            .Sum(t => -t.Amount);

        NetAmount = TotalIncome - TotalExpenses;
        IsNetPositive = NetAmount >= 0;

        // The previous period has the same length and ends the day before StartDate. For a range
        // of Mar 1 to Mar 31, periodDays is 30, previousPeriodEnd is Feb 28 and
        // previousPeriodStart is Jan 29 in a non-leap year, which also spans 31 inclusive days.
        var periodDays = (EndDate - StartDate).Days;
        var previousPeriodEnd = StartDate.AddDays(-1);
        var previousPeriodStart = previousPeriodEnd.AddDays(-periodDays);

        // Splits are expanded the same way as the current period, so both periods are compared on
        // the same basis.
        var previousTransactions = ReportViewModelBase.ExpandSplitsForReporting(
            await GetTransactionsForPeriodAsync(previousPeriodStart, previousPeriodEnd)).ToList();

        var prevIncome = previousTransactions
            .Where(ReportViewModelBase.IsIncomeTransaction)
            .Sum(t => t.Amount);

        var prevExpenses = previousTransactions
            .Where(ReportViewModelBase.IsExpenseTransaction)
            .Sum(t => -t.Amount);

        IncomeChangePercent = CalculateChangePercent(TotalIncome, prevIncome);
        ExpenseChangePercent = CalculateChangePercent(TotalExpenses, prevExpenses);

        // Groups by year and month and orders them chronologically, so the three parallel lists
        // below line up index for index with the chart labels.
        var monthlyGroups = filteredTransactions
            .GroupBy(t => new { t.Date.Year, t.Date.Month })
            .Select(g => new
            {
                g.Key.Year,
                g.Key.Month,
                Income = g.Where(ReportViewModelBase.IsIncomeTransaction).Sum(t => t.Amount),
                Expenses = g.Where(ReportViewModelBase.IsExpenseTransaction).Sum(t => -t.Amount)
            })
            .OrderBy(g => g.Year)
            .ThenBy(g => g.Month)
            .ToList();

        MonthlyData.Clear();
        ChartSeries.Clear();
        // XAxes is rebuilt because the labels depend on which months are present. YAxes stays as
        // InitializeAxes set it.
        XAxes.Clear();

        var incomeList = new List<decimal>();
        var expenseList = new List<decimal>();
        var labels = new List<string>();

        foreach (var group in monthlyGroups)
        {
            var monthDate = new DateTime(group.Year, group.Month, 1);
            // The chart shows only the month abbreviation. The table row uses "MMM yyyy".
            var monthLabel = monthDate.ToString("MMM");
            var net = group.Income - group.Expenses;
            // Savings rate is the net as a share of income. Income of 4000 and expenses of 3000
            // give a net of 1000 and a rate of 25. When income is zero or negative the rate is 0,
            // which avoids dividing by zero.
            var savingsRate = group.Income > 0 ? net / group.Income * 100 : 0;

            MonthlyData.Add(new MonthlyIncomeExpenseRowViewModel
            {
                Month = monthDate,
                MonthLabel = monthDate.ToString("MMM yyyy"),
                Income = group.Income,
                Expenses = group.Expenses,
                Net = net,
                SavingsRate = savingsRate,
                IsNetPositive = net >= 0
            });

            incomeList.Add(group.Income);
            expenseList.Add(group.Expenses);
            labels.Add(monthLabel);
        }

        ChartSeries.Add(new ColumnSeries<decimal>
        {
            Name = "Income",
            Values = incomeList,
            Fill = new SolidColorPaint(SKColor.Parse(IncomeColor)),
            MaxBarWidth = 30
        });

        ChartSeries.Add(new ColumnSeries<decimal>
        {
            Name = "Expenses",
            Values = expenseList,
            Fill = new SolidColorPaint(SKColor.Parse(ExpenseColor)),
            MaxBarWidth = 30
        });

        XAxes.Add(new Axis { Labels = labels, LabelsRotation = 0 });

        // The rows were just added in ascending month order, so this resets the sort state to
        // match what is on screen.
        RestoreDefaultSort();

        // The trees were built from the previous cache. They are rebuilt only for the active tree
        // mode, and Summary leaves MonthDetailGroups unchanged.
        if (ViewMode == IncomeExpenseViewMode.Detail)
        {
            BuildDetailGroups();
        }
        else if (ViewMode == IncomeExpenseViewMode.Transactions)
        {
            BuildTransactionsGroups();
        }
    }

    protected override void RestoreDefaultSort()
    {
        SortColumn = nameof(MonthlyIncomeExpenseRowViewModel.Month);
        SortAscending = true;
    }

    protected override void ApplyCurrentSort()
    {
        // An empty sort column or an empty table leaves the rows untouched.
        if (string.IsNullOrEmpty(SortColumn) || MonthlyData.Count == 0)
        {
            return;
        }

        // Each branch materialises with ToList before the collection is cleared. A lazy OrderBy
        // over MonthlyData would otherwise enumerate the emptied collection. An unknown column
        // gives null, and the rows stay as they are.
        var sorted = SortColumn switch
        {
            nameof(MonthlyIncomeExpenseRowViewModel.Month) => SortAscending
                ? MonthlyData.OrderBy(x => x.Month).ToList()
                : MonthlyData.OrderByDescending(x => x.Month).ToList(),
            nameof(MonthlyIncomeExpenseRowViewModel.Income) => SortAscending
                ? MonthlyData.OrderBy(x => x.Income).ToList()
                : MonthlyData.OrderByDescending(x => x.Income).ToList(),
            nameof(MonthlyIncomeExpenseRowViewModel.Expenses) => SortAscending
                ? MonthlyData.OrderBy(x => x.Expenses).ToList()
                : MonthlyData.OrderByDescending(x => x.Expenses).ToList(),
            nameof(MonthlyIncomeExpenseRowViewModel.Net) => SortAscending
                ? MonthlyData.OrderBy(x => x.Net).ToList()
                : MonthlyData.OrderByDescending(x => x.Net).ToList(),
            nameof(MonthlyIncomeExpenseRowViewModel.SavingsRate) => SortAscending
                ? MonthlyData.OrderBy(x => x.SavingsRate).ToList()
                : MonthlyData.OrderByDescending(x => x.SavingsRate).ToList(),
            _ => null
        };

        if (sorted != null)
        {
            // The collection is refilled one item at a time, so bound views see a reset followed
            // by one add per row.
            MonthlyData.Clear();
            foreach (var item in sorted)
            {
                MonthlyData.Add(item);
            }
        }
    }

    [RelayCommand]
    private void DrilldownMonth(MonthlyIncomeExpenseRowViewModel? row)
    {
        // The command can be invoked with no row, for example when nothing is selected. In that
        // case it does nothing.
        if (row is null) return;

        // Builds the inclusive first and last day of the row's month. For February 2024,
        // monthStart is Feb 1 and monthEnd is Mar 1 minus one day, which is Feb 29.
        var monthStart = new DateOnly(row.Month.Year, row.Month.Month, 1);
        var monthEnd = monthStart.AddMonths(1).AddDays(-1);

        // Filters the cached split-expanded set, so the drilldown shows exactly what the monthly
        // totals were built from. Null payee or category names are replaced with display defaults,
        // and the account name is left empty.
        var transactions = _cachedTransactions
            .Where(t => t.Date >= monthStart && t.Date <= monthEnd)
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

        ShowTransactionDrilldown($"Transactions - {row.MonthLabel}", transactions);
    }

    private static decimal? CalculateChangePercent(decimal current, decimal previous)
    {
        // Returns null when previous is zero, because the ratio is undefined.
        if (previous == 0) return null;
        // The result is rounded to one decimal place. For example, a current value of 1500 against
        // a previous value of 1200 gives 300 / 1200 × 100 = 25.0.
        return Math.Round((current - previous) / previous * 100, 1);
    }

    protected override async Task PerformExportAsync(ExportFormat format)
    {
        // CSV is written here from the monthly rows in their current sort order. Every other
        // format goes to the base implementation.
        if (format == ExportFormat.Csv)
        {
            var sb = new StringBuilder();
            sb.AppendLine("Month,Income,Expenses,Net,Savings Rate");

            foreach (var row in MonthlyData)
            {
                // The month label is quoted. Money values use two decimals, and the savings rate
                // uses one decimal with a % suffix.
                sb.AppendLine($"\"{row.MonthLabel}\",{row.Income:F2},{row.Expenses:F2},{row.Net:F2},{row.SavingsRate:F1}%");
            }

            await SaveCsvAsync(sb.ToString());
            return;
        }

        await base.PerformExportAsync(format);
    }

    protected override byte[] GeneratePdfBytes()
    {
        // The PDF reflects the current view mode, the expansion state and the sort order at the
        // moment of export.
        var document = new IncomeVsExpenseReportDocument(BuildReportData(), ReportCompanyName);
        return document.GeneratePdf();
    }

    internal IncomeVsExpenseReportData BuildReportData()
    {
        // Only month and year are compared. A range inside one month prints as "March 2024", and
        // any other range prints as "Mar 1 - Apr 15, 2024".
        var periodLabel = StartDate.Month == EndDate.Month && StartDate.Year == EndDate.Year
            ? StartDate.ToString("MMMM yyyy")
            : $"{StartDate:MMM d} - {EndDate:MMM d, yyyy}";

        // Any view mode other than Detail or Transactions prints as Summary.
        var printMode = ViewMode switch
        {
            IncomeExpenseViewMode.Detail => IncomeExpensePrintViewMode.Detail,
            IncomeExpenseViewMode.Transactions => IncomeExpensePrintViewMode.Transactions,
            _ => IncomeExpensePrintViewMode.Summary
        };

        if (ViewMode == IncomeExpenseViewMode.Detail)
        {
            // Prefers the groups on screen so their expansion state carries into the PDF. It
            // computes fresh groups from the cache only when none are built.
            var groups = MonthDetailGroups.Count > 0
                ? MonthDetailGroups.ToList()
                : IncomeVsExpenseReportGrouper.ComputeDetailGroups(_cachedTransactions);

            return new IncomeVsExpenseReportData
            {
                Title = ReportTitle,
                StartDate = StartDate,
                EndDate = EndDate,
                PeriodLabel = periodLabel,
                ViewMode = printMode,
                TotalIncome = TotalIncome,
                TotalExpenses = TotalExpenses,
                DetailGroups = groups.Select(m => MapMonthDetail(m, includeAllTransactions: false)).ToList()
            };
        }

        if (ViewMode == IncomeExpenseViewMode.Transactions)
        {
            // Accounts without an Id are dropped. Grouping by Id keeps the first name for each Id,
            // so a duplicate Id cannot make ToDictionary throw.
            var accountMap = Accounts
                .Where(a => a.Id.HasValue)
                .GroupBy(a => a.Id!.Value)
                .ToDictionary(g => g.Key, g => g.First().Name);

            var groups = MonthDetailGroups.Count > 0
                ? MonthDetailGroups.ToList()
                : IncomeVsExpenseReportGrouper.ComputeTransactionsGroups(_cachedTransactions, accountMap);

            // With IncludeAll every category's transactions are printed. With MatchScreen only the
            // expanded categories' transactions are printed, following MapMonthDetail.
            var includeAll = PdfTransactionScope == PdfTransactionScope.IncludeAll;

            return new IncomeVsExpenseReportData
            {
                Title = ReportTitle,
                StartDate = StartDate,
                EndDate = EndDate,
                PeriodLabel = periodLabel,
                ViewMode = printMode,
                TotalIncome = TotalIncome,
                TotalExpenses = TotalExpenses,
                DetailGroups = groups.Select(m => MapMonthDetail(m, includeAllTransactions: includeAll)).ToList(),
                TransactionColumnSet = MapColumnSet(TransactionColumnSet)
            };
        }

        // Summary mode sends only the month label, income and expenses per row, in MonthlyData's
        // current order. Net and savings rate are left for the document to derive or omit.
        return new IncomeVsExpenseReportData
        {
            Title = ReportTitle,
            StartDate = StartDate,
            EndDate = EndDate,
            PeriodLabel = periodLabel,
            ViewMode = printMode,
            MonthlyData = MonthlyData.Select(m => new RenlaRa.Desktop.Services.Reporting.MonthlyData
            {
                Month = m.MonthLabel,
                Income = m.Income,
                Expenses = m.Expenses
            }).ToList(),
            TotalIncome = TotalIncome,
            TotalExpenses = TotalExpenses
        };
    }

    /// <summary>
    /// Copies one month's tree (month, sections, categories) into PDF data. Amounts and counts are
    /// always kept, so totals print even for categories whose transaction lines are left out.
    /// </summary>
    private static IncomeExpenseMonthDetailData MapMonthDetail(
        MonthDetailGroupViewModel month,
        bool includeAllTransactions = false)
    {
        return new IncomeExpenseMonthDetailData
        {
            MonthLabel = month.MonthLabel,
            Income = month.Income,
            Expenses = month.Expenses,
            TransactionCount = month.TransactionCount,
            Sections = month.Sections.Select(s => new IncomeExpenseSectionData
            {
                SectionName = s.SectionName,
                IsIncome = s.IsIncome,
                Amount = s.Amount,
                TransactionCount = s.TransactionCount,
                Categories = s.Categories.Select(c => new IncomeExpenseCategoryData
                {
                    CategoryName = c.CategoryName,
                    IsIncome = c.IsIncome,
                    Amount = c.Amount,
                    TransactionCount = c.TransactionCount,
                    Transactions = includeAllTransactions || c.IsExpanded
                        ? c.Transactions.Select(t => new TransactionDetailData
                        {
                            Date = t.Date,
                            Payee = t.Payee,
                            Memo = t.Memo,
                            AccountName = t.AccountName,
                            Amount = t.Amount
                        }).ToList()
                        : new List<TransactionDetailData>()
                }).ToList()
            }).ToList()
        };
    }

    /// <summary>
    /// DatePayeeAmount and any value not listed here map to the narrowest layout.
    /// </summary>
    private static IncomeExpenseTransactionColumnSet MapColumnSet(TransactionColumnSet columnSet) => columnSet switch
    {
        TransactionColumnSet.DatePayeeMemoAmount => IncomeExpenseTransactionColumnSet.DatePayeeMemoAmount,
        TransactionColumnSet.DatePayeeAccountMemoAmount => IncomeExpenseTransactionColumnSet.DatePayeeAccountMemoAmount,
        _ => IncomeExpenseTransactionColumnSet.DatePayeeAmount
    };

    public bool ShowSummary => ViewMode == IncomeExpenseViewMode.Summary;

    public bool ShowDetail => ViewMode == IncomeExpenseViewMode.Detail;

    public bool ShowTransactions => ViewMode == IncomeExpenseViewMode.Transactions;

    /// <summary>
    /// The expand and collapse toolbar applies to both tree modes.
    /// </summary>
    public bool ShowTreeToolbar => ShowDetail || ShowTransactions;

    /// <summary>
    /// Memo shows for both memo-bearing sets. Account shows only for the widest set.
    /// </summary>
    public bool ShowMemoColumn => TransactionColumnSet is TransactionColumnSet.DatePayeeMemoAmount
        or TransactionColumnSet.DatePayeeAccountMemoAmount;

    public bool ShowAccountColumn => TransactionColumnSet == TransactionColumnSet.DatePayeeAccountMemoAmount;

    [RelayCommand]
    private void SetViewMode(IncomeExpenseViewMode mode)
    {
        // Assigning first raises the Show* notifications, so the tree panel becomes visible as it
        // is filled. Summary builds nothing and keeps the old groups.
        ViewMode = mode;
        if (mode == IncomeExpenseViewMode.Detail)
        {
            BuildDetailGroups();
        }
        else if (mode == IncomeExpenseViewMode.Transactions)
        {
            BuildTransactionsGroups();
        }
    }

    [RelayCommand]
    private void ExpandAll()
    {
        // Sets all three levels so the whole tree opens. Category expansion also decides which
        // transactions print under Detail or MatchScreen.
        foreach (var month in MonthDetailGroups)
        {
            month.IsExpanded = true;
            foreach (var section in month.Sections)
            {
                section.IsExpanded = true;
                foreach (var category in section.Categories)
                {
                    category.IsExpanded = true;
                }
            }
        }
    }

    [RelayCommand]
    private void CollapseAll()
    {
        // Collapsing categories also removes their transaction lines from a Detail or MatchScreen
        // PDF.
        foreach (var month in MonthDetailGroups)
        {
            month.IsExpanded = false;
            foreach (var section in month.Sections)
            {
                section.IsExpanded = false;
                foreach (var category in section.Categories)
                {
                    category.IsExpanded = false;
                }
            }
        }
    }

    private void BuildDetailGroups()
    {
        // Rebuilding from the cache replaces the group objects, so any expansion the user set is
        // lost on reload or mode switch.
        MonthDetailGroups.Clear();
        var groups = IncomeVsExpenseReportGrouper.ComputeDetailGroups(_cachedTransactions);
        foreach (var grp in groups)
        {
            MonthDetailGroups.Add(grp);
        }
    }

    private void BuildTransactionsGroups()
    {
        MonthDetailGroups.Clear();

        // Builds the same Id-to-name map as BuildReportData, so account names on screen and in the
        // PDF come from the same lookup.
        var accountMap = Accounts
            .Where(a => a.Id.HasValue)
            .GroupBy(a => a.Id!.Value)
            .ToDictionary(g => g.Key, g => g.First().Name);

        var groups = IncomeVsExpenseReportGrouper.ComputeTransactionsGroups(_cachedTransactions, accountMap);

        foreach (var grp in groups)
        {
            MonthDetailGroups.Add(grp);
        }
    }
}
