/*
 * Builds a one-year business tax summary of income against expenses, split by whether each expense
 * category maps to a Schedule C line. Choosing a tax year sets the base date range and starts a
 * refresh. LoadReportDataAsync then fetches the year's transactions, keeps only some statuses and
 * eligible accounts, groups business expenses by category name, scales each group by its
 * category's deductible percentage and splits the groups by mapping. Rows and totals are computed
 * off the UI thread and published on the Avalonia UI thread. The pie chart, the drilldown and the
 * CSV and PDF exports all read the state left by the last completed load.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Accounts.Queries.GetAllAccounts;
using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Application.Categories.Queries.GetCategoryTree;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Common.Models;
using RenlaRa.Application.Transactions.DTOs;
using RenlaRa.Application.Transactions.Queries.SearchTransactions;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.Services.Reporting;
using RenlaRa.Desktop.Services.Reporting.Documents;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Tax;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using RenlaRa.Application.Export.Models;

namespace RenlaRa.Desktop.ViewModels.Reports;

/// <summary>
/// Report showing business income vs expenses by Schedule C category, with deductibility percentages.
/// </summary>
public partial class TaxSummaryReportViewModel : ReportViewModelBase
{
    /// <summary>
    /// Mappings are reloaded on every data load, before GetMapping is called for any category.
    /// </summary>
    private readonly IScheduleCMappingService _mappingService;
    private ILogger<TaxSummaryReportViewModel>? _logger;

    /// <summary>
    /// Resolves the logger on first use and keeps it; if resolution throws, the error is swallowed
    /// and null is returned, so callers skip logging.
    /// </summary>
    private ILogger<TaxSummaryReportViewModel>? GetLogger()
    {
        if (_logger is null)
        {
            try { _logger = App.GetService<ILoggerFactory>()?.CreateLogger<TaxSummaryReportViewModel>(); }
            catch { }
        }
        return _logger;
    }

    [ObservableProperty]
    private TaxYearItem? _selectedTaxYear;

    [ObservableProperty]
    private decimal _totalIncome;

    [ObservableProperty]
    private decimal _totalDeductibleExpenses;

    [ObservableProperty]
    private decimal _totalOtherExpenses;

    [ObservableProperty]
    private decimal _estimatedNetProfit;

    [ObservableProperty]
    private bool _hasDeductibleExpenses;

    [ObservableProperty]
    private bool _hasOtherExpenses;

    /// <summary>
    /// Deductible Schedule C categories, sorted by amount descending.
    /// </summary>
    public ObservableCollection<TaxCategoryRow> DeductibleExpenses { get; } = new();

    /// <summary>
    /// Business expenses with no Schedule C line assigned.
    /// </summary>
    public ObservableCollection<TaxCategoryRow> OtherBusinessExpenses { get; } = new();

    [ObservableProperty]
    private bool _isDeductibleExpanded = true;

    [ObservableProperty]
    private bool _isOtherExpensesExpanded = true;

    public void ToggleDeductible() => IsDeductibleExpanded = !IsDeductibleExpanded;
    public void ToggleOtherExpenses() => IsOtherExpensesExpanded = !IsOtherExpensesExpanded;

    // Chart data
    public ObservableCollection<ISeries> ChartSeries { get; } = new();

    /// <summary>
    /// Ten colours, indexed modulo the array length, so an eleventh category reuses the first
    /// colour.
    /// </summary>
    private static readonly string[] CategoryColors = new[]
    {
        "#3B82F6", "#10B981", "#F59E0B", "#EF4444", "#8B5CF6",
        "#EC4899", "#06B6D4", "#84CC16", "#F97316", "#6366F1"
    };

    // Cached transactions for drilldown filtering
    private IReadOnlyList<TransactionListItemDto> _cachedTransactions = Array.Empty<TransactionListItemDto>();

    public ObservableCollection<TaxYearItem> TaxYears { get; } = new();

    public TaxSummaryReportViewModel(
        IMediator mediator,
        IScheduleCMappingService mappingService,
        INavigationService? navigationService = null,
        IDesktopSettingsService? settingsService = null,
        ICacheInvalidationService? cacheInvalidationService = null)
        : base(mediator, navigationService, settingsService, cacheInvalidationService)
    {
        _mappingService = mappingService;
        ReportTitle = "Tax Summary";
        HasGraph = true;

        // This must follow the _mappingService assignment, because selecting the first year fires
        // OnSelectedTaxYearChanged, which starts a load that uses the mapping service.
        InitializeTaxYears();

        // Tax report is locked to the Business type
        SelectedBusinessTypeFilter = BusinessTypeFilters.FirstOrDefault(f => f.FilterValue == RenlaRa.Domain.Transactions.BusinessType.Business.ToString());
        // The business filter is locked, but the load filters on BusinessType "Business" itself
        // rather than on this selection.
        IsBusinessTypeFilterLocked = true;
    }

    private void InitializeTaxYears()
    {
        TaxYears.Clear();
        var currentYear = DateTime.Today.Year;
        // Five years, from the current year down to four years earlier; the current year comes
        // first.
        for (int year = currentYear; year >= currentYear - 4; year--)
        {
            TaxYears.Add(new TaxYearItem { Year = year, DisplayName = year.ToString() });
        }
        // Selects the current year, which starts the first refresh.
        SelectedTaxYear = TaxYears.FirstOrDefault();
    }

    /// <summary>
    /// A null selection leaves the date range and the displayed data unchanged.
    /// </summary>
    partial void OnSelectedTaxYearChanged(TaxYearItem? value)
    {
        if (value is not null)
        {
            StartDate = new DateTime(value.Year, 1, 1);
            EndDate = new DateTime(value.Year, 12, 31);
            // The task is discarded, so the property setter returns before loading finishes.
            _ = RefreshDataAsync();
        }
    }

    protected override async Task LoadReportDataAsync()
    {
        // Fetch all transactions for the tax year
        var taxYear = SelectedTaxYear?.Year ?? DateTime.Today.Year;
        // The range comes from SelectedTaxYear, not from StartDate/EndDate, and falls back to the
        // current year when nothing is selected.
        var startDate = DateOnly.FromDateTime(new DateTime(taxYear, 1, 1));
        var endDate = DateOnly.FromDateTime(new DateTime(taxYear, 12, 31));

        var dateRange = DateRange.Custom(startDate, endDate);
        // Status is left null so that every status comes back; only one query is sent, with a
        // large page size, and no further pages are requested.
        var query = new SearchTransactionsQuery(
            Status: null, // We filter by status client-side
            DateRange: dateRange,
            PageSize: 50000);

        var result = await Mediator.Send(query);

        // Filter to pending/cleared/reconciled only
        var transactions = result.Items
            .Where(t => t.Status is "Pending" or "Cleared" or "Reconciled")
            .ToList();

        // Closed and archived accounts still hold the tax year's transactions.
        var accounts = await Mediator.Send(new GetAllAccountsQuery(IncludeClosed: true, IncludeArchived: true));

        // Only accounts whose AccountType string parses and whose type is Schedule C eligible are
        // kept; accounts with unparseable types are dropped.
        var eligibleAccountIds = new HashSet<Guid>();
        foreach (var a in accounts)
        {
            if (Enum.TryParse<RenlaRa.Domain.Accounts.AccountType>(a.AccountType, out var at) && at.IsScheduleCEligible())
                eligibleAccountIds.Add(a.Id);
        }
        // Split expansion runs before the account filter, and this list feeds the totals, the
        // groups and the drilldown cache.
        var filtered = ReportViewModelBase.ExpandSplitsForReporting(transactions)
            .Where(t => eligibleAccountIds.Contains(t.AccountId))
            .ToList();

        // The cache holds every eligible transaction, personal ones included; DrilldownCategory
        // applies the business and expense filters again.
        _cachedTransactions = filtered;

        // Filter to business transactions for the tax report
        var businessExpenses = filtered
            .Where(t => IsExpenseTransaction(t) && t.BusinessType == "Business")
            .ToList();

        // Income is summed with its stored sign, while expenses are negated below, so expenses are
        // stored as negative amounts and both totals come out positive.
        var businessIncome = filtered
            .Where(t => IsIncomeTransaction(t) && t.BusinessType == "Business")
            .ToList();

        // Load category deductible percentages
        var categoryDeductibleLookup = new Dictionary<Guid, decimal>();
        // If the category tree fails to load, the lookup stays empty and every category falls back
        // to 100% deductible.
        try
        {
            var categories = await Mediator.Send(new GetCategoryTreeQuery());
            // Fills the lookup with deductible percentages keyed by category id.
            ReportViewModelBase.FlattenCategoryTree(categories, categoryDeductibleLookup);
        }
        catch (Exception ex)
        {
            GetLogger()?.LogWarning(ex, "Failed to load category deductible percentages, using defaults");
        }

        // Load Schedule C mappings
        await _mappingService.LoadMappingsAsync();
        // Groups are keyed by category name, and the percentage is looked up through the id of the
        // group's first transaction, so categories that share a name also share that one
        // percentage.
        var categoryGroups = businessExpenses
            .GroupBy(t => t.CategoryName ?? "Uncategorized")
            .Select(g =>
            {
                var catName = g.Key;
                var first = g.First();
                var categoryId = first.CategoryId;
                // A missing category id, or an id absent from the lookup, gives 100%.
                var deductiblePercent = categoryId.HasValue && categoryDeductibleLookup.TryGetValue(categoryId.Value, out var dp)
                    ? dp : 100m;
                // Worked example: amounts of -200 and -50 give a raw amount of 250; at 50%
                // deductible, Amount is 125.
                var rawAmount = g.Sum(t => -t.Amount);
                var amount = rawAmount * (deductiblePercent / 100m);
                return new
                {
                    CategoryName = catName,
                    Amount = amount,
                    RawAmount = rawAmount,
                    DeductiblePercent = deductiblePercent,
                    TransactionCount = g.Count(),
                    Mapping = _mappingService.GetMapping(catName)
                };
            })
            .OrderByDescending(g => g.Amount)
            .ToList();

        // Split into deductible and other categories
        var deductibleGroups = categoryGroups.Where(g => g.Mapping.HasValue).ToList();
        // Groups with no Schedule C mapping become "other" expenses and are still deducted from
        // net profit.
        var otherGroups = categoryGroups.Where(g => !g.Mapping.HasValue).ToList();

        // Both totals use the scaled Amount, not RawAmount.
        var totalDeductible = deductibleGroups.Sum(g => g.Amount);
        var totalOther = otherGroups.Sum(g => g.Amount);
        var totalIncome = businessIncome.Sum(t => t.Amount);

        // Build row lists off UI thread
        var deductibleRows = deductibleGroups.Select(g =>
        {
            var line = g.Mapping!.Value;
            // Share of the deductible total, rounded to one decimal place; for example, 125 of 500
            // gives 25.0. A zero total gives 0 and avoids division by zero.
            var percentage = totalDeductible > 0 ? Math.Round((g.Amount / totalDeductible) * 100, 1) : 0;
            return new TaxCategoryRow
            {
                CategoryName = g.CategoryName,
                Amount = g.Amount,
                RawAmount = g.RawAmount,
                DeductiblePercent = g.DeductiblePercent,
                Percentage = percentage,
                TransactionCount = g.TransactionCount,
                ScheduleCLine = $"Line {line.GetLineNumber()} - {line.GetDisplayName()}"
            };
        }).ToList();

        var otherRows = otherGroups.Select(g =>
        {
            // Same share calculation as for deductible rows, but against the other-expense total.
            var percentage = totalOther > 0 ? Math.Round((g.Amount / totalOther) * 100, 1) : 0;
            return new TaxCategoryRow
            {
                CategoryName = g.CategoryName,
                Amount = g.Amount,
                RawAmount = g.RawAmount,
                DeductiblePercent = g.DeductiblePercent,
                Percentage = percentage,
                TransactionCount = g.TransactionCount,
                ScheduleCLine = null
            };
        }).ToList();

        // Update UI on UI thread
        await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
        {
            // The view observes these collections, so they are replaced here on the UI thread, not
            // during the calculation above.
            DeductibleExpenses.Clear();
            foreach (var row in deductibleRows) DeductibleExpenses.Add(row);

            OtherBusinessExpenses.Clear();
            foreach (var row in otherRows) OtherBusinessExpenses.Add(row);

            TotalIncome = totalIncome;
            TotalDeductibleExpenses = totalDeductible;
            TotalOtherExpenses = totalOther;
            // Net profit subtracts both mapped and unmapped expenses from income.
            EstimatedNetProfit = totalIncome - totalDeductible - totalOther;

            // Update toggle flags
            HasDeductibleExpenses = deductibleRows.Count > 0;
            // These flags drive the section visibility in the view and decide whether the CSV
            // writes the other-expenses section.
            HasOtherExpenses = otherRows.Count > 0;

            // Update Pie Chart
            BuildPieChart(deductibleRows);
        });
    }

    /// <summary>
    /// Adds one single-value series per row; only deductible rows are charted, and each label shows
    /// the row's precomputed Percentage rather than the chart's own share.
    /// </summary>
    private void BuildPieChart(List<TaxCategoryRow> categories)
    {
        ChartSeries.Clear();

        int colorIndex = 0;
        var pieSeries = new List<PieSeries<decimal>>();

        foreach (var category in categories)
        {
            // With more rows than colours, the modulo wraps the index back to the start of the
            // palette.
            var color = CategoryColors[colorIndex % CategoryColors.Length];
            pieSeries.Add(new PieSeries<decimal>
            {
                Values = new[] { category.Amount },
                Name = category.CategoryName,
                Fill = new SolidColorPaint(SkiaSharp.SKColor.Parse(color)),
                DataLabelsSize = 12,
                DataLabelsFormatter = point => $"{category.Percentage:F1}%",
            });
            colorIndex++;
        }

        foreach (var series in pieSeries)
            ChartSeries.Add(series);
    }

    /// <summary>
    /// Lists the cached transactions of one category, matching by name with the same
    /// "Uncategorized" fallback used in grouping.
    /// </summary>
    [RelayCommand]
    private void DrilldownCategory(TaxCategoryRow? row)
    {
        if (row is null) return;

        // Amounts are absolute raw values, not scaled by the deductible percentage, so they can
        // sum to more than the row's Amount.
        var drilldownItems = _cachedTransactions
            .Where(t => IsExpenseTransaction(t) &&
                       t.BusinessType == "Business" &&
                       (t.CategoryName ?? "Uncategorized") == row.CategoryName)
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

        // Shows the drilldown through the base class, titled with the category name.
        ShowTransactionDrilldown($"Transactions - {row.CategoryName}", drilldownItems);
    }

    /// <summary>
    /// CSV is built here from the displayed totals and rows; every other format is handed to the
    /// base class.
    /// </summary>
    protected override async Task PerformExportAsync(ExportFormat format)
    {
        if (format == ExportFormat.Csv)
        {
            var csv = new StringBuilder();
            // The year label falls back to the current year when nothing is selected, as in the
            // load.
            var taxYear = SelectedTaxYear?.Year ?? DateTime.Today.Year;
            csv.AppendLine($"Tax Summary - Tax Year {taxYear}");
            csv.AppendLine();
            csv.AppendLine("SUMMARY");
            csv.AppendLine($"Total Business Income,{TotalIncome:F2}");
            csv.AppendLine($"Total Deductible Expenses,{TotalDeductibleExpenses:F2}");
            csv.AppendLine($"Total Other Expenses,{TotalOtherExpenses:F2}");
            csv.AppendLine($"Estimated Net Profit,{EstimatedNetProfit:F2}");
            csv.AppendLine();
            csv.AppendLine("DEDUCTIBLE EXPENSES");
            csv.AppendLine("Category,Schedule C Line,Deductible %,Deductible Amount,Percentage,Transaction Count");
            // The deductible header is always written, even when there are no rows; category and
            // line text are wrapped in double quotes.
            foreach (var row in DeductibleExpenses)
                csv.AppendLine($"\"{row.CategoryName}\",\"{row.ScheduleCLine}\",{row.DeductiblePercent:F0}%,{row.Amount:F2},{row.Percentage:F1}%,{row.TransactionCount}");
            csv.AppendLine();
            // Unlike the deductible section, the other-expenses section is written only when there
            // are rows.
            if (HasOtherExpenses)
            {
                csv.AppendLine("OTHER BUSINESS EXPENSES");
                csv.AppendLine("Category,Deductible %,Deductible Amount,Percentage,Transaction Count");
                foreach (var row in OtherBusinessExpenses)
                    csv.AppendLine($"\"{row.CategoryName}\",{row.DeductiblePercent:F0}%,{row.Amount:F2},{row.Percentage:F1}%,{row.TransactionCount}");
            }

            // The CSV text goes to the base class's save routine, and the early return keeps the
            // base export from also running.
            await SaveCsvAsync(csv.ToString());
            return;
        }

        await base.PerformExportAsync(format);
    }

    /// <summary>
    /// Builds the PDF from the current collections, so it reflects the last completed load rather
    /// than a fresh query.
    /// </summary>
    protected override byte[] GeneratePdfBytes()
    {
        var taxYear = SelectedTaxYear?.Year ?? DateTime.Today.Year;

        // The report's dates are recomputed as the full calendar year, and other categories carry
        // no Schedule C line.
        var document = new TaxSummaryReportDocument(new TaxSummaryReportData
        {
            Title = ReportTitle,
            TaxYear = taxYear,
            StartDate = new DateTime(taxYear, 1, 1),
            EndDate = new DateTime(taxYear, 12, 31),
            TotalIncome = TotalIncome,
            TotalDeductibleExpenses = TotalDeductibleExpenses,
            TotalOtherExpenses = TotalOtherExpenses,
            EstimatedNetProfit = EstimatedNetProfit,
            DeductibleCategories = DeductibleExpenses.Select(d => new TaxSummaryCategoryData
            {
                CategoryName = d.CategoryName,
                Amount = d.Amount,
                DeductiblePercent = d.DeductiblePercent,
                Percentage = d.Percentage,
                ScheduleCLine = d.ScheduleCLine
            }).ToList(),
            OtherCategories = OtherBusinessExpenses.Select(o => new TaxSummaryCategoryData
            {
                CategoryName = o.CategoryName,
                Amount = o.Amount,
                DeductiblePercent = o.DeductiblePercent,
                Percentage = o.Percentage,
                ScheduleCLine = null
            }).ToList()
        }, ReportCompanyName);

        // The document object renders the bytes that the base class writes out.
        return document.GeneratePdf();
    }
}
