/*
 * Builds the "spending by payee" report from the filtered transactions of the base report: split
 * lines are expanded, expense rows are kept, and they are grouped by trimmed payee name into
 * summary rows and a pie chart. The expanded list is cached in `_cachedTransactions`, and the
 * drill-down, the Detail and Transactions tree views, and PDF data building all filter it again
 * rather than reloading. So `LoadReportDataAsync` must run first, or those paths see an empty
 * list. CSV export writes the summary rows itself, and PDF export goes through `BuildReportData`,
 * which reflects the current view mode, sort order and expansion state.
 */
using System.Collections.ObjectModel;
using System.Text;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LiveChartsCore;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using MediatR;
using RenlaRa.Application.Transactions.DTOs;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.Services.Reporting;
using RenlaRa.Desktop.Services.Reporting.Documents;
using SkiaSharp;
using RenlaRa.Application.Export.Models;

namespace RenlaRa.Desktop.ViewModels.Reports;

public partial class SpendingByPayeeReportViewModel : ReportViewModelBase
{
    /// <summary>
    /// Summary rows, one per normalized payee, cleared and refilled on each load and reordered in
    /// place by `ApplyCurrentSort`.
    /// </summary>
    public ObservableCollection<PayeeSpendingRowViewModel> PayeeSpending { get; } = [];
    /// <summary>
    /// Holds at most ten pie slices, one for each of the largest payees.
    /// </summary>
    public ObservableCollection<ISeries> ChartSeries { get; } = [];
    /// <summary>
    /// Shared by the Detail and Transactions views; each mode switch clears and rebuilds it, and
    /// `ExpandAll`/`CollapseAll` change its expansion flags, which the PDF scope reads.
    /// </summary>
    public ObservableCollection<PayeeDetailGroupViewModel> PayeeDetailGroups { get; } = [];

    /// <summary>
    /// The constructor selects by index, so index 1 must stay the memo option that matches the
    /// default of `_transactionColumnSet`.
    /// </summary>
    public ObservableCollection<TransactionColumnSetOption> TransactionColumnSetOptions { get; } =
    [
        new TransactionColumnSetOption { DisplayName = "Date, Payee, Amount", Value = TransactionColumnSet.DatePayeeAmount },
        new TransactionColumnSetOption { DisplayName = "+ Memo", Value = TransactionColumnSet.DatePayeeMemoAmount },
        new TransactionColumnSetOption { DisplayName = "+ Account, Memo", Value = TransactionColumnSet.DatePayeeAccountMemoAmount },
    ];

    public ObservableCollection<PdfTransactionScopeOption> PdfTransactionScopeOptions { get; } =
    [
        new PdfTransactionScopeOption { DisplayName = "PDF: Match screen", Value = PdfTransactionScope.MatchScreen },
        new PdfTransactionScopeOption { DisplayName = "PDF: Include all transactions", Value = PdfTransactionScope.IncludeAll },
    ];

    [ObservableProperty] private decimal _totalSpending;

    /// <summary>
    /// Changing the mode raises change notifications for every derived `Show*` flag so the bound
    /// panels swap together.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowSummary))]
    [NotifyPropertyChangedFor(nameof(ShowDetail))]
    [NotifyPropertyChangedFor(nameof(ShowTransactions))]
    [NotifyPropertyChangedFor(nameof(ShowTreeToolbar))]
    private SpendingReportViewMode _viewMode;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowMemoColumn))]
    [NotifyPropertyChangedFor(nameof(ShowAccountColumn))]
    private TransactionColumnSet _transactionColumnSet = TransactionColumnSet.DatePayeeMemoAmount;

    /// <summary>
    /// Both selections are set in the constructor; their change handlers push the chosen enum value
    /// into `TransactionColumnSet` and `PdfTransactionScope`.
    /// </summary>
    [ObservableProperty] private TransactionColumnSetOption _selectedColumnSetOption = null!;
    [ObservableProperty] private PdfTransactionScope _pdfTransactionScope = PdfTransactionScope.IncludeAll;
    [ObservableProperty] private PdfTransactionScopeOption _selectedPdfScopeOption = null!;

    public bool ShowSummary => ViewMode == SpendingReportViewMode.Summary;
    public bool ShowDetail => ViewMode == SpendingReportViewMode.Detail;
    public bool ShowTransactions => ViewMode == SpendingReportViewMode.Transactions;
    public bool ShowTreeToolbar => ShowDetail || ShowTransactions;

    /// <summary>
    /// Memo shows for both memo sets; account only for the widest set.
    /// </summary>
    public bool ShowMemoColumn => TransactionColumnSet is TransactionColumnSet.DatePayeeMemoAmount or TransactionColumnSet.DatePayeeAccountMemoAmount;
    public bool ShowAccountColumn => TransactionColumnSet == TransactionColumnSet.DatePayeeAccountMemoAmount;

    /// <summary>
    /// Split-expanded rows from the last load, non-expenses included, so every consumer applies
    /// `IsExpenseTransaction` again.
    /// </summary>
    private IReadOnlyList<TransactionListItemDto> _cachedTransactions = [];

    [ObservableProperty] private string _periodLabel = string.Empty;

    /// <summary>
    /// Ten colors; row colors wrap with modulo, so the eleventh payee reuses the first color.
    /// </summary>
    private static readonly string[] PayeeColors =
        ["#3B82F6", "#10B981", "#F59E0B", "#EF4444", "#8B5CF6", "#EC4899", "#06B6D4", "#84CC16", "#F97316", "#6366F1"];

    public SpendingByPayeeReportViewModel(IMediator mediator, INavigationService? navigationService = null, 
        IDesktopSettingsService? settingsService = null, ICacheInvalidationService? cacheInvalidationService = null)
        : base(mediator, navigationService, settingsService, cacheInvalidationService)
    {
        ReportTitle = "Spending by Payee";
        HasGraph = true;
        // Setting this runs `OnSelectedColumnSetOptionChanged`, which writes the same
        // `DatePayeeMemoAmount` value the field already holds.
        SelectedColumnSetOption = TransactionColumnSetOptions[1];
        SelectedPdfScopeOption = PdfTransactionScopeOptions.First(o => o.Value == PdfTransactionScope.IncludeAll);
    }

    partial void OnSelectedColumnSetOptionChanged(TransactionColumnSetOption value)
    {
        // A null selection leaves the previous column set in effect.
        if (value != null)
            TransactionColumnSet = value.Value;
    }

    partial void OnSelectedPdfScopeOptionChanged(PdfTransactionScopeOption value)
    {
        if (value != null)
            PdfTransactionScope = value.Value;
    }

    /// <summary>
    /// Loads the data, caches the expanded rows, rebuilds summary rows and chart, and rebuilds the
    /// tree if a tree view is showing.
    /// </summary>
    protected override async Task LoadReportDataAsync()
    {
        var rawTransactions = await GetFilteredTransactionsAsync();
        // The expanded rows, not the raw ones, are cached, so later grouping and drill-down work
        // on the same rows as the totals.
        var expandedTransactions = ReportViewModelBase.ExpandSplitsForReporting(rawTransactions);
        _cachedTransactions = expandedTransactions;

        var transactions = expandedTransactions
            .Where(IsExpenseTransaction)
            .ToList();

        // Amounts are negated so outflows stored as negative values count as positive spending;
        // amounts of -25 and -15 give a total of 40.
        TotalSpending = transactions.Sum(t => -t.Amount);
        PeriodLabel = GetPeriodLabel();

        // Grouping on the normalized name merges blank payees into "Unknown Payee" and names that
        // differ only by surrounding spaces. The descending order decides which payees get chart
        // slices.
        var payeeGroups = transactions
            .GroupBy(t => NormalizePayee(t.PayeeDisplayName))
            .Select(g => new
            {
                Payee = g.Key,
                Amount = g.Sum(t => -t.Amount),
                TransactionCount = g.Count()
            })
            .OrderByDescending(g => g.Amount)
            .ToList();

        PayeeSpending.Clear();
        ChartSeries.Clear();
        var colorIndex = 0;
        var pieSlices = new List<PieSeries<decimal>>();

        foreach (var group in payeeGroups)
        {
            // A zero total gives 0% instead of dividing by zero; a payee with 30 of 120 gets 25.0.
            var percentage = TotalSpending > 0 ? Math.Round(group.Amount / TotalSpending * 100, 1) : 0;

            PayeeSpending.Add(new PayeeSpendingRowViewModel
            {
                PayeeName = group.Payee,
                Amount = group.Amount,
                Percentage = percentage,
                Color = PayeeColors[colorIndex % PayeeColors.Length],
                TransactionCount = group.TransactionCount,
                DrillDownCommand = DrillDownToTransactionsCommand
            });

            // Because groups are sorted by amount, only the ten largest payees get slices; the
            // rest appear only as rows, so the pie does not cover the full total.
            if (colorIndex < 10)
            {
                // The label shows the row's percentage with no decimals, so 33.3 appears as "33%".
                var currentPercentage = percentage;
                pieSlices.Add(new PieSeries<decimal>
                {
                    Values = new[] { group.Amount },
                    Name = group.Payee,
                    Fill = new SolidColorPaint(SKColor.Parse(PayeeColors[colorIndex % PayeeColors.Length])),
                    DataLabelsSize = 12,
                    DataLabelsPosition = LiveChartsCore.Measure.PolarLabelsPosition.Outer,
                    DataLabelsFormatter = point => $"{currentPercentage:F0}%",
                });
            }

            colorIndex++;
        }

        foreach (var series in pieSlices)
            ChartSeries.Add(series);

        // Resets sort state to Amount descending, the order the rows were just added in.
        RestoreDefaultSort();

        // Rebuilds the open tree from the new cache so it does not keep groups from the previous
        // load.
        if (ViewMode == SpendingReportViewMode.Detail) BuildDetailGroups();
        else if (ViewMode == SpendingReportViewMode.Transactions) BuildTransactionsGroups();
    }

    protected override void RestoreDefaultSort()
    {
        SortColumn = "Amount";
        SortAscending = false;
    }

    protected override void ApplyCurrentSort()
    {
        // Does nothing when no column is chosen or there are no rows.
        if (string.IsNullOrEmpty(SortColumn) || PayeeSpending.Count == 0) return;

        // An unrecognized column name yields null and leaves the current order unchanged.
        var sorted = SortColumn switch
        {
            "PayeeName" => SortAscending ? PayeeSpending.OrderBy(x => x.PayeeName).ToList() : PayeeSpending.OrderByDescending(x => x.PayeeName).ToList(),
            "Amount" => SortAscending ? PayeeSpending.OrderBy(x => x.Amount).ToList() : PayeeSpending.OrderByDescending(x => x.Amount).ToList(),
            "Percentage" => SortAscending ? PayeeSpending.OrderBy(x => x.Percentage).ToList() : PayeeSpending.OrderByDescending(x => x.Percentage).ToList(),
            "TransactionCount" => SortAscending ? PayeeSpending.OrderBy(x => x.TransactionCount).ToList() : PayeeSpending.OrderByDescending(x => x.TransactionCount).ToList(),
            _ => null
        };

        if (sorted != null)
        {
            // The collection is get-only and bound by reference, so it is refilled in place rather
            // than replaced.
            PayeeSpending.Clear();
            foreach (var item in sorted) PayeeSpending.Add(item);
        }
    }

    private string GetPeriodLabel()
    {
        // A range inside one calendar month shows the full month name and year. Otherwise both
        // ends are shown as abbreviated month and day, with the year only after the end date.
        if (StartDate.Month == EndDate.Month && StartDate.Year == EndDate.Year)
            return StartDate.ToString("MMMM yyyy");

        return $"{StartDate:MMM d} - {EndDate:MMM d, yyyy}";
    }

    private static string NormalizePayee(string? payee)
    {
        // Null, empty and whitespace-only names all fall into one bucket.
        if (string.IsNullOrWhiteSpace(payee))
            return "Unknown Payee";

        return payee.Trim();
    }

    [RelayCommand]
    private void DrillDownToTransactions(PayeeSpendingRowViewModel? payee)
    {
        // A null command parameter is ignored.
        if (payee is null) return;

        // Rows are matched by normalized name, so the "Unknown Payee" row finds its blank-payee
        // transactions. The drill-down shows the raw payee text, absolute amounts, midnight times
        // and no account name.
        var filtered = _cachedTransactions
            .Where(t => IsExpenseTransaction(t) && NormalizePayee(t.PayeeDisplayName) == payee.PayeeName)
            .OrderBy(t => t.Date)
            .Select(t => new TransactionDrilldownItem
            {
                TransactionId = t.Id,
                Date = t.Date.ToDateTime(TimeOnly.MinValue),
                Payee = t.PayeeDisplayName ?? string.Empty,
                Category = t.CategoryName ?? "Uncategorized",
                Amount = Math.Abs(t.Amount),
                AccountName = string.Empty
            });

        ShowTransactionDrilldown($"Transactions - {payee.PayeeName}", filtered);
    }

    protected override async Task PerformExportAsync(ExportFormat format)
    {
        if (format == ExportFormat.Csv)
        {
            // Exports the rows in their current sort order. Payee names are quoted with inner
            // quotes doubled, amounts use two decimals, and percentages one decimal with a "%"
            // suffix.
            var sb = new StringBuilder();
            sb.AppendLine("Payee,Amount,Percentage,Transaction Count");
            foreach (var p in PayeeSpending)
            {
                var payeeName = (p.PayeeName ?? string.Empty).Replace("\"", "\"\"");
                sb.AppendLine($"\"{payeeName}\",{p.Amount:F2},{p.Percentage:F1}%,{p.TransactionCount}");
            }

            // The folder under My Documents is created if missing, and a second-resolution
            // timestamp keeps file names apart.
            var desktopPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "RenlaRa", "Reports");
            Directory.CreateDirectory(desktopPath);
            var filename = $"Spending_By_Payee_{DateTime.Now:yyyyMMdd_HHmmss}.csv";
            var filePath = Path.Combine(desktopPath, filename);
            await File.WriteAllTextAsync(filePath, sb.ToString());

            // Opens the written file in the shell's default application for its type.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = filePath,
                UseShellExecute = true
            });
        }
        else
        {
            // Every other format goes to the base export.
            await base.PerformExportAsync(format);
        }
    }

    protected override byte[] GeneratePdfBytes()
    {
        // The PDF document is built from the same snapshot that `BuildReportData` produces for the
        // current screen state.
        var document = new SpendingByPayeeReportDocument(BuildReportData(), ReportCompanyName);
        return document.GeneratePdf();
    }

    /// <summary>
    /// The summary payee list is always included and follows the current sort order. In Detail and
    /// Transactions modes, the on-screen groups are reused if built; otherwise they are computed
    /// from the cache, so printing works before the tree has been shown.
    /// </summary>
    internal SpendingByPayeeReportData BuildReportData()
    {
        var printMode = ViewMode switch
        {
            SpendingReportViewMode.Detail => SpendingReportPrintViewMode.Detail,
            SpendingReportViewMode.Transactions => SpendingReportPrintViewMode.Transactions,
            _ => SpendingReportPrintViewMode.Summary,
        };

        if (ViewMode == SpendingReportViewMode.Detail)
        {
            var detailGroups = (PayeeDetailGroups.Count > 0
                ? PayeeDetailGroups.ToList()
                : SpendingByPayeeReportGrouper.ComputeDetailGroups(_cachedTransactions.Where(IsExpenseTransaction).ToList(), TotalSpending))
                .Select(g => new PayeeDetailGroupData
                {
                    Payee = g.PayeeName,
                    Amount = g.Amount,
                    Percentage = g.Percentage,
                    TransactionCount = g.TransactionCount,
                    Categories = g.Categories.Select(c => new PayeeCategoryDetailData
                    {
                        Category = c.CategoryName,
                        Amount = c.Amount,
                        Percentage = c.Percentage,
                        TransactionCount = c.TransactionCount,
                    }).ToList(),
                })
                .ToList();

            return new SpendingByPayeeReportData
            {
                Title = ReportTitle,
                StartDate = StartDate,
                EndDate = EndDate,
                PeriodLabel = PeriodLabel,
                ViewMode = printMode,
                DetailGroups = detailGroups,
                Payees = BuildSummaryPayeeDataList(),
                TotalSpending = TotalSpending,
            };
        }

        if (ViewMode == SpendingReportViewMode.Transactions)
        {
            // Accounts without an Id are skipped, and a repeated Id keeps the first name seen.
            var accountNames = Accounts
                .Where(a => a.Id.HasValue)
                .GroupBy(a => a.Id!.Value)
                .ToDictionary(g => g.Key, g => g.First().Name);

            var groups = PayeeDetailGroups.Count > 0
                ? PayeeDetailGroups.ToList()
                : SpendingByPayeeReportGrouper.ComputeTransactionsGroups(_cachedTransactions.Where(IsExpenseTransaction).ToList(), TotalSpending, accountNames);

            // With IncludeAll every category carries its transactions; with MatchScreen only
            // expanded categories do and collapsed ones print an empty list.
            var includeAll = PdfTransactionScope == PdfTransactionScope.IncludeAll;

            var detailGroups = groups
                .Select(g => new PayeeDetailGroupData
                {
                    Payee = g.PayeeName,
                    Amount = g.Amount,
                    Percentage = g.Percentage,
                    TransactionCount = g.TransactionCount,
                    Categories = g.Categories.Select(c => new PayeeCategoryDetailData
                    {
                        Category = c.CategoryName,
                        Amount = c.Amount,
                        Percentage = c.Percentage,
                        TransactionCount = c.TransactionCount,
                        Transactions = includeAll || c.IsExpanded
                            ? c.Transactions.Select(t => new TransactionDetailData
                            {
                                Date = t.Date,
                                Payee = t.Payee,
                                Memo = t.Memo,
                                AccountName = t.AccountName,
                                Amount = t.Amount,
                            }).ToList()
                            : [],
                    }).ToList(),
                })
                .ToList();

            return new SpendingByPayeeReportData
            {
                Title = ReportTitle,
                StartDate = StartDate,
                EndDate = EndDate,
                PeriodLabel = PeriodLabel,
                ViewMode = printMode,
                DetailGroups = detailGroups,
                Payees = BuildSummaryPayeeDataList(),
                TotalSpending = TotalSpending,
                TransactionColumnSet = MapColumnSet(TransactionColumnSet),
            };
        }

        // Summary mode, and any other mode value, prints only the payee rows and the total.
        return new SpendingByPayeeReportData
        {
            Title = ReportTitle,
            StartDate = StartDate,
            EndDate = EndDate,
            PeriodLabel = PeriodLabel,
            ViewMode = printMode,
            Payees = BuildSummaryPayeeDataList(),
            TotalSpending = TotalSpending,
        };
    }

    private List<PayeeSpendingData> BuildSummaryPayeeDataList()
    {
        return PayeeSpending.Select(p => new PayeeSpendingData
        {
            Payee = p.PayeeName,
            Amount = p.Amount,
            Percentage = p.Percentage,
            TransactionCount = p.TransactionCount,
        }).ToList();
    }

    /// <summary>
    /// Maps the screen enum to the print enum, with unmapped values falling back to the narrowest
    /// set.
    /// </summary>
    private static SpendingTransactionColumnSet MapColumnSet(TransactionColumnSet columnSet) => columnSet switch
    {
        TransactionColumnSet.DatePayeeAmount => SpendingTransactionColumnSet.DatePayeeAmount,
        TransactionColumnSet.DatePayeeMemoAmount => SpendingTransactionColumnSet.DatePayeeMemoAmount,
        TransactionColumnSet.DatePayeeAccountMemoAmount => SpendingTransactionColumnSet.DatePayeeAccountMemoAmount,
        _ => SpendingTransactionColumnSet.DatePayeeAmount,
    };

    [RelayCommand]
    private void SetViewMode(SpendingReportViewMode mode)
    {
        // The mode is set before building so the `Show*` flags switch as the tree fills. Switching
        // to Summary leaves `PayeeDetailGroups` as it is.
        ViewMode = mode;

        if (mode == SpendingReportViewMode.Detail)
            BuildDetailGroups();
        else if (mode == SpendingReportViewMode.Transactions)
            BuildTransactionsGroups();
    }

    [RelayCommand]
    private void ExpandAll()
    {
        // Expands both payee and category levels, which also makes a MatchScreen PDF include every
        // category's transactions.
        foreach (var group in PayeeDetailGroups)
        {
            group.IsExpanded = true;
            foreach (var category in group.Categories)
            {
                category.IsExpanded = true;
            }
        }
    }

    [RelayCommand]
    private void CollapseAll()
    {
        foreach (var group in PayeeDetailGroups)
        {
            group.IsExpanded = false;
            foreach (var category in group.Categories)
            {
                category.IsExpanded = false;
            }
        }
    }

    private void BuildDetailGroups()
    {
        // Cleared first so repeated calls never append duplicate groups.
        PayeeDetailGroups.Clear();

        var expenses = _cachedTransactions.Where(IsExpenseTransaction).ToList();
        // Percentages inside the groups are computed against the same `TotalSpending` as the
        // summary rows.
        var groups = SpendingByPayeeReportGrouper.ComputeDetailGroups(expenses, TotalSpending);

        foreach (var group in groups)
            PayeeDetailGroups.Add(group);
    }

    private void BuildTransactionsGroups()
    {
        PayeeDetailGroups.Clear();

        // Builds the same Id-to-name map as `BuildReportData` so account names shown on screen and
        // in the PDF agree.
        var accountNames = Accounts
            .Where(a => a.Id.HasValue)
            .GroupBy(a => a.Id!.Value)
            .ToDictionary(g => g.Key, g => g.First().Name);

        var expenses = _cachedTransactions.Where(IsExpenseTransaction).ToList();
        var groups = SpendingByPayeeReportGrouper.ComputeTransactionsGroups(expenses, TotalSpending, accountNames);

        foreach (var group in groups)
            PayeeDetailGroups.Add(group);
    }
}
