/*
 * Builds a profit-and-loss report laid out in columns for a desktop view. The chosen date range is
 * cut into monthly, quarterly or yearly columns, and a trailing TOTAL column is added. Each
 * column's transactions are fetched, along with a previous-year or previous-period range when a
 * comparison is on. They are classified into P&L sections and turned into a fixed-order list of
 * header, line, subtotal, grand-total and separator rows. The full row list is kept privately;
 * collapse state filters it into ReportLines, and RebuildCellGroups then attaches per-column cells
 * with prior, dollar-change, percent-change and percent-of-revenue values. CSV and PDF exports
 * read only the rows currently visible, together with their cell groups.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Reports.Services;
using RenlaRa.Application.Transactions.DTOs;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.Services.Reporting;
using RenlaRa.Desktop.Services.Reporting.Documents;
using QuestPDF.Fluent;
using RenlaRa.Application.Export.Models;
using ServicePLSectionType = RenlaRa.Application.Reports.Services.PLSectionType;

namespace RenlaRa.Desktop.ViewModels.Reports;

/// <summary>
/// Period type for columnar P&L.
/// </summary>
public enum PeriodDisplayType { Monthly, Quarterly, Yearly }

/// <summary>
/// P&L Comparison ViewModel.
/// Shows Profit & Loss with time-period columns, optional Prior Year data, and toggleable analysis sub-columns.
/// Categories are classified via IProfitLossClassificationService:
/// signed amounts keyed by CategoryType, GroupName used for operating-expense sub-grouping.
/// </summary>
public partial class ProfitLossComparisonViewModel : ReportViewModelBase
{
    /// <summary>
    /// Decides which transactions are transfers and maps each remaining one to a section, display
    /// name and optional group name; every report row is built from its output.
    /// </summary>
    private readonly IProfitLossClassificationService _classificationService;

    /// <summary>
    /// Revenue per column, including a summed TOTAL entry. BuildReportLines writes it and
    /// RebuildCellGroups reads it as the denominator of percent of income. It is the same array
    /// object as the revenue totals used for GROSS PROFIT.
    /// </summary>
    private decimal[] _totalRevenuePerColumn = Array.Empty<decimal>();

    // ═══════════════════════════════════════════════════
    // COLLAPSE / EXPAND STATE
    // ═══════════════════════════════════════════════════
    // Collapsed section keys: "REVENUE", "COGS", "OPEX", "OTHER" for sections,
    // or the subgroup name (e.g. "Payroll") for OPEX subgroups.
    private readonly HashSet<string> _collapsedSections = new();

    // Full (unfiltered) report lines — source of truth; ReportLines holds the
    // collapsed/expanded view actually bound to the UI.
    private List<ComparisonLineItem> _fullReportLines = new();

    // ═══════════════════════════════════════════════════
    // OBSERVABLE PROPERTIES
    // ═══════════════════════════════════════════════════

    [ObservableProperty]
    private PeriodDisplayItem? _selectedPeriodDisplay;

    /// <summary>
    /// Its Key selects previous-year or previous-period ranges in GetComparisonDates, and its
    /// ColumnLabel is copied onto every PeriodColumn for the header.
    /// </summary>
    [ObservableProperty]
    private ComparisonOption? _selectedComparisonOption;

    /// <summary>
    /// Set from OnSelectedComparisonOptionChanged: true for any selection other than "none". It
    /// decides whether comparison transactions are fetched at all.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HeaderHeight))]
    [NotifyPropertyChangedFor(nameof(ShowSubHeaders))]
    private bool _showPriorYear;

    /// <summary>
    /// Each analysis toggle adds a fixed width to every column group and a value to each
    /// PeriodCellGroup. Changing one rebuilds cell groups without reloading data.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HeaderHeight))]
    [NotifyPropertyChangedFor(nameof(ShowSubHeaders))]
    private bool _showDollarChange;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HeaderHeight))]
    [NotifyPropertyChangedFor(nameof(ShowSubHeaders))]
    private bool _showPercentChange;

    /// <summary>
    /// Percent of income is each cell's share of that same column's total revenue; it is null when
    /// that column's revenue is zero.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HeaderHeight))]
    [NotifyPropertyChangedFor(nameof(ShowSubHeaders))]
    private bool _showPercentOfIncome;

    /// <summary>
    /// Set during load when more than six columns exist, counting TOTAL, so six months plus TOTAL
    /// already gives true.
    /// </summary>
    [ObservableProperty]
    private bool _hasManyColumns;

    // ═══════════════════════════════════════════════════
    // DERIVED PROPERTIES
    // ═══════════════════════════════════════════════════

    public bool ShowSubHeaders => ShowPriorYear || ShowDollarChange || ShowPercentChange || ShowPercentOfIncome;
    /// <summary>
    /// Grid header height: the taller value is used whenever any analysis sub-column, including the
    /// comparison column, is on.
    /// </summary>
    public double HeaderHeight => ShowSubHeaders ? 58 : 30;

    // ═══════════════════════════════════════════════════
    // COLLECTIONS
    // ═══════════════════════════════════════════════════

    public ObservableCollection<PeriodColumn> PeriodColumns { get; } = new();
    /// <summary>
    /// Rows actually bound to the grid. This is a filtered view of _fullReportLines that
    /// RebuildVisibleLines fills and RebuildCellGroups refills after attaching cell data.
    /// </summary>
    public ObservableCollection<ComparisonLineItem> ReportLines { get; } = new();
    public ObservableCollection<PeriodDisplayItem> PeriodDisplayOptions { get; } = new();
    public ObservableCollection<ComparisonOption> ComparisonOptions { get; } = new();

    // Column width constants
    private const double CyColumnWidth = 120;
    /// <summary>
    /// Widths summed per period by RebuildCellGroups. The current-period width always counts; the
    /// others count only while their toggle is on.
    /// </summary>
    private const double PyColumnWidth = 100;
    private const double DollarChangeColumnWidth = 100;
    private const double PercentChangeColumnWidth = 80;
    private const double PercentOfIncomeColumnWidth = 80;

    // ═══════════════════════════════════════════════════
    // FILTER CAPABILITIES
    // ═══════════════════════════════════════════════════

    public override bool ShowAccountFilter => false;
    public override bool ShowDateRangeFilter => true;
    public override bool ShowBusinessTypeFilter => true;
    public override bool ShowTagFilter => true;

    // ═══════════════════════════════════════════════════
    // CONSTRUCTOR
    // ═══════════════════════════════════════════════════

    public ProfitLossComparisonViewModel(
        IMediator mediator,
        IProfitLossClassificationService classificationService,
        Desktop.Services.INavigationService? navigationService = null,
        Desktop.Services.IDesktopSettingsService? settingsService = null,
        Desktop.Services.ICacheInvalidationService? cacheInvalidationService = null)
        : base(mediator, navigationService, settingsService, cacheInvalidationService)
    {
        _classificationService = classificationService;
        ReportTitle = "Profit & Loss - Comparison";

        // List order matters: index 0 of each list becomes the initial selection at the end of the
        // constructor.
        PeriodDisplayOptions.Add(new PeriodDisplayItem { Type = PeriodDisplayType.Monthly, DisplayName = "Monthly" });
        PeriodDisplayOptions.Add(new PeriodDisplayItem { Type = PeriodDisplayType.Quarterly, DisplayName = "Quarterly" });
        PeriodDisplayOptions.Add(new PeriodDisplayItem { Type = PeriodDisplayType.Yearly, DisplayName = "Yearly" });
        // Keys are compared as literals elsewhere. "none" turns the comparison off and
        // "previous_period" selects shifted-period ranges; any other key falls back to
        // previous-year dates.
        ComparisonOptions.Add(new ComparisonOption { Key = "none", DisplayName = "No Comparison", ColumnLabel = "" });
        ComparisonOptions.Add(new ComparisonOption { Key = "previous_year", DisplayName = "Previous Year (PY)", ColumnLabel = "PY" });
        ComparisonOptions.Add(new ComparisonOption { Key = "previous_period", DisplayName = "Previous Period (PP)", ColumnLabel = "PP" });

        // These assignments fire the generated change handlers, which check _isConstructing before
        // triggering a refresh.
        SelectedPeriodDisplay = PeriodDisplayOptions[0];
        SelectedComparisonOption = ComparisonOptions[0];
    }

    protected override PageOrientation GetDefaultPrintOrientation() => PageOrientation.Landscape;

    // ═══════════════════════════════════════════════════
    // PROPERTY CHANGE HANDLERS
    // ═══════════════════════════════════════════════════

    partial void OnSelectedPeriodDisplayChanged(PeriodDisplayItem? value)
    {
        // A new period type changes the column set itself, so the whole report is reloaded rather
        // than only the cell groups.
        if (!_isConstructing)
            RefreshDataAsync();
    }

    partial void OnSelectedComparisonOptionChanged(ComparisonOption? value)
    {
        if (_isConstructing) return;

        // Set before refreshing so the reload already knows whether to fetch comparison data. A
        // null selection also counts as a comparison, because null differs from "none".
        ShowPriorYear = value?.Key != "none";
        RefreshDataAsync();
    }

    /// <summary>
    /// The analysis toggles only change derived cell values, so the existing rows are reused and
    /// only cell groups and header widths are rebuilt.
    /// </summary>
    partial void OnShowDollarChangeChanged(bool value) => RebuildCellGroups();

    partial void OnShowPercentChangeChanged(bool value) => RebuildCellGroups();

    partial void OnShowPercentOfIncomeChanged(bool value) => RebuildCellGroups();

    // ═══════════════════════════════════════════════════
    // DATA LOADING
    // ═══════════════════════════════════════════════════

    protected override async Task LoadReportDataAsync()
    {
        var dateStart = DateOnly.FromDateTime(StartDate);
        var dateEnd = DateOnly.FromDateTime(EndDate);
        var displayType = SelectedPeriodDisplay?.Type ?? PeriodDisplayType.Monthly;

        // Columns are regenerated from scratch and copied into the bound collection. Each column's
        // index is the key into the period and comparison dictionaries below.
        var columns = GeneratePeriodColumns(dateStart, dateEnd, displayType);
        PeriodColumns.Clear();
        foreach (var col in columns) PeriodColumns.Add(col);

        HasManyColumns = columns.Count > 6;

        // Both dictionaries are keyed by column index. The TOTAL column never gets an entry, so
        // its amounts stay zero until FillTotalColumn sums the period columns.
        var periodData = new Dictionary<int, List<(PLClassification C, decimal Amount)>>();
        var comparisonData = new Dictionary<int, List<(PLClassification C, decimal Amount)>>();

        for (int i = 0; i < columns.Count; i++)
        {
            var col = columns[i];
            // TOTAL is never fetched, since its values are always derived from the other columns.
            if (col.IsTotal) continue;

            // Splits are expanded before classification so each split part can fall into its own
            // category. One query runs per period column, plus one more per column when a
            // comparison is on.
            var transactions = ExpandSplitsForReporting(
                await GetTransactionsForPeriodAsync(col.StartDate.ToDateTime(TimeOnly.MinValue), col.EndDate.ToDateTime(TimeOnly.MinValue)));
            periodData[i] = ClassifyTransactions(transactions);

            if (ShowPriorYear)
            {
                // Comparison ranges are derived per column, so a clipped first or last column
                // keeps the same partial span in the shifted range.
                var (pyStart, pyEnd) = GetComparisonDates(col, displayType);
                var comparisonTransactions = ExpandSplitsForReporting(
                    await GetTransactionsForPeriodAsync(pyStart.ToDateTime(TimeOnly.MinValue), pyEnd.ToDateTime(TimeOnly.MinValue)));
                comparisonData[i] = ClassifyTransactions(comparisonTransactions);
            }
        }

        // Order matters: rows are built, then filtered by collapse state, then given cell groups,
        // because RebuildCellGroups only walks the rows already in ReportLines.
        _fullReportLines = BuildReportLines(columns, periodData, comparisonData);
        RebuildVisibleLines();
        RebuildCellGroups();
    }

    /// <summary>
    /// Computes the comparison-period dates for a given column.
    /// </summary>
    private (DateOnly Start, DateOnly End) GetComparisonDates(PeriodColumn column, PeriodDisplayType displayType)
    {
        // A null selection falls back to previous year. The previous-period branch shifts by the
        // column's own length: 1, 3 or 12 months.
        var comparisonKey = SelectedComparisonOption?.Key ?? "previous_year";
        if (comparisonKey == "previous_period")
        {
            return displayType switch
            {
                PeriodDisplayType.Monthly => (column.StartDate.AddMonths(-1), ShiftPeriodEnd(column.EndDate, -1)),
                PeriodDisplayType.Quarterly => (column.StartDate.AddMonths(-3), ShiftPeriodEnd(column.EndDate, -3)),
                _ => (column.StartDate.AddYears(-1), ShiftPeriodEnd(column.EndDate, -12))
            };
        }
        // Previous year, and any key other than previous_period, moves both ends back 12 months;
        // for example, a Q2 2024 column becomes 2023-04-01 to 2023-06-30.
        return (column.StartDate.AddYears(-1), ShiftPeriodEnd(column.EndDate, -12));
    }

    /// <summary>
    /// Shifts a period end date by the given number of months, keeping a month-end date on the month end.
    /// </summary>
    private static DateOnly ShiftPeriodEnd(DateOnly end, int months)
    {
        // AddMonths clamps the day but never extends it: 2024-04-30 minus one month gives
        // 2024-03-30. Since the 30th is April's last day, the result is moved to 2024-03-31. A
        // mid-month end such as 2024-04-10 simply becomes 2024-03-10.
        var shifted = end.AddMonths(months);
        return end.Day == DateTime.DaysInMonth(end.Year, end.Month)
            ? new DateOnly(shifted.Year, shifted.Month, DateTime.DaysInMonth(shifted.Year, shifted.Month))
            : shifted;
    }

    /// <summary>
    /// Classifies a list of transactions into (classification, amount) pairs.
    /// Signed amount works for both income and expense.
    /// Excludes transfer transactions.
    /// </summary>
    private List<(PLClassification C, decimal Amount)> ClassifyTransactions(
        IReadOnlyList<TransactionListItemDto> transactions)
    {
        // Transfers are dropped first. Each kept transaction pairs its classification with its raw
        // signed amount, and sign handling is left to the per-section sums.
        return transactions
            .Where(t => !_classificationService.IsTransfer(t.CategoryName, t.IsTransfer, t.CategoryType))
            .Select(t => (_classificationService.Classify(t.CategoryName, t.Amount, t.CategoryType), t.Amount))
            .ToList();
    }

    // ═══════════════════════════════════════════════════
    // COLUMN GENERATION
    // ═══════════════════════════════════════════════════

    private static List<PeriodColumn> GeneratePeriodColumns(DateOnly start, DateOnly end, PeriodDisplayType type)
    {
        var columns = new List<PeriodColumn>();

        switch (type)
        {
            case PeriodDisplayType.Monthly:
                // The loop starts at the first of the start month, and each column is clipped to
                // the real start and end. For example, 2024-02-15 to 2024-04-10 yields Feb 2024
                // (02-15..02-29), Mar 2024 (03-01..03-31) and Apr 2024 (04-01..04-10).
                for (var d = new DateOnly(start.Year, start.Month, 1); d <= end; d = d.AddMonths(1))
                {
                    var colStart = d < start ? start : d;
                    // Adding one month and subtracting a day gives the true month end, including
                    // 29 February in leap years.
                    var colEnd = d.AddMonths(1).AddDays(-1);
                    var adjustedEnd = colEnd > end ? end : colEnd;
                    columns.Add(new PeriodColumn
                    {
                        Label = d.ToString("MMM yyyy"),
                        StartDate = colStart,
                        EndDate = adjustedEnd
                    });
                }
                break;

            case PeriodDisplayType.Quarterly:
                // The quarter start month comes from the start date: May gives ((5-1)/3)*3+1 = 4,
                // so the loop begins on 1 April and labels that column Q2.
                for (var d = new DateOnly(start.Year, ((start.Month - 1) / 3) * 3 + 1, 1); d <= end; d = d.AddMonths(3))
                {
                    var colStart = d < start ? start : d;
                    var colEnd = d.AddMonths(3).AddDays(-1);
                    var adjustedEnd = colEnd > end ? end : colEnd;
                    // Quarter number from the loop date: April gives (4-1)/3+1 = 2.
                    var q = (d.Month - 1) / 3 + 1;
                    columns.Add(new PeriodColumn
                    {
                        Label = $"Q{q} {d.Year}",
                        StartDate = colStart,
                        EndDate = adjustedEnd
                    });
                }
                break;

            case PeriodDisplayType.Yearly:
                // Yearly columns run from 1 January to 31 December, clipped the same way. For
                // example, 2023-07-01 to 2024-03-31 gives 2023 (07-01..12-31) and 2024
                // (01-01..03-31).
                for (var d = new DateOnly(start.Year, 1, 1); d <= end; d = d.AddYears(1))
                {
                    var colStart = d < start ? start : d;
                    var colEnd = new DateOnly(d.Year, 12, 31);
                    var adjustedEnd = colEnd > end ? end : colEnd;
                    columns.Add(new PeriodColumn
                    {
                        Label = d.Year.ToString(),
                        StartDate = colStart,
                        EndDate = adjustedEnd
                    });
                }
                break;
        }

        // TOTAL is always appended last and spans the full range. Later code finds it both by
        // IsTotal and by its being the final index.
        columns.Add(new PeriodColumn
        {
            Label = "TOTAL",
            StartDate = start,
            EndDate = end,
            IsTotal = true
        });

        return columns;
    }

    // ═══════════════════════════════════════════════════
    // P&L REPORT BUILDING (Section-based)
    // ═══════════════════════════════════════════════════

    private List<ComparisonLineItem> BuildReportLines(
        List<PeriodColumn> columns,
        Dictionary<int, List<(PLClassification C, decimal Amount)>> periodData,
        Dictionary<int, List<(PLClassification C, decimal Amount)>> comparisonData)
    {
        var items = new List<ComparisonLineItem>();
        var colCount = columns.Count;
        // hasPY needs both the toggle and at least one fetched comparison column. When it is
        // false, every row gets an empty ComparisonAmounts list.
        var hasPY = ShowPriorYear && comparisonData.Count > 0;
        // Category names are collected from current and comparison data together, so a category
        // seen only in the comparison range still gets its own row.
        var allClassifications = periodData.Values.SelectMany(v => v).ToList();
        if (hasPY)
            allClassifications.AddRange(comparisonData.Values.SelectMany(v => v));

        // Distinct category names per section, across current and comparison data.
        var revenueCategories = allClassifications
            .Where(c => c.C.Section == ServicePLSectionType.Revenue)
            .Select(c => c.C.DisplayName).Distinct()
            .OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToList();

        var cogsCategories = allClassifications
            .Where(c => c.C.Section == ServicePLSectionType.CostOfGoodsSold)
            .Select(c => c.C.DisplayName).Distinct()
            .OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToList();

        // Index of the TOTAL column, skipped when checking rows for non-zero amounts.
        var totalColIndex = colCount > 0 && columns[colCount - 1].IsTotal ? colCount - 1 : -1;

        // Revenue per column, with the TOTAL entry at zero. Because this array is also stored in
        // _totalRevenuePerColumn, the sum written to its last entry below appears through both
        // names.
        var revenueTotals = GetSectionTotals(ServicePLSectionType.Revenue, null, columns, periodData, true);
        _totalRevenuePerColumn = revenueTotals;
        // Fix TOTAL column for revenue — sum of all monthly values (GetSectionTotals returns 0 for TOTAL)
        if (colCount > 0 && columns[colCount - 1].IsTotal)
        {
            // For example, months of 1000, 1500 and 0 give a TOTAL revenue of 2500, which becomes
            // the percent-of-income base for the TOTAL column.
            decimal revTotal = 0;
            for (int i = 0; i < colCount - 1; i++)
                revTotal += _totalRevenuePerColumn[i];
            _totalRevenuePerColumn[colCount - 1] = revTotal;
        }

        // Stays empty when there are no COGS categories; ComputeGrossProfit and MakeGrandTotal
        // treat missing COGS entries as zero.
        var cogsTotals = Array.Empty<decimal>();

        // ── Revenue ──
        if (revenueCategories.Count > 0)
        {
            // The SectionKey set on every row of a section is what ShouldShowLine checks when that
            // section is collapsed.
            var revHeader = MakeSectionHeader("REVENUE", colCount, hasPY);
            revHeader.SectionKey = "REVENUE";
            items.Add(revHeader);
            foreach (var cat in revenueCategories)
            {
                // Revenue keeps the signed amount as is. Rows whose period and comparison values
                // are all zero are dropped, but the section subtotal still sums every classified
                // transaction.
                var line = MakeLineItem(cat, ServicePLSectionType.Revenue, null, cat, columns, periodData, comparisonData, hasPY, 1, true);
                if (!HasNonZeroAmounts(line, totalColIndex)) continue;
                line.SectionKey = "REVENUE";
                items.Add(line);
            }
            var revSub = MakeSubtotal("Total Revenue", ServicePLSectionType.Revenue, null, columns, periodData, comparisonData, hasPY, true);
            revSub.SectionKey = "REVENUE";
            items.Add(revSub);
            items.Add(MakeSeparator(colCount, hasPY));
        }

        // ── Cost of Goods Sold ──
        if (cogsCategories.Count > 0)
        {
            var cogsHeader = MakeSectionHeader("COST OF GOODS SOLD", colCount, hasPY);
            cogsHeader.SectionKey = "COGS";
            items.Add(cogsHeader);
            foreach (var cat in cogsCategories)
            {
                // Cost lines pass isPositiveNatural false, so signed amounts are negated and a
                // -300 cost displays as 300.
                var line = MakeLineItem(cat, ServicePLSectionType.CostOfGoodsSold, null, cat, columns, periodData, comparisonData, hasPY, 1, false);
                if (!HasNonZeroAmounts(line, totalColIndex)) continue;
                line.SectionKey = "COGS";
                items.Add(line);
            }
            var cogsSub = MakeSubtotal("Total COGS", ServicePLSectionType.CostOfGoodsSold, null, columns, periodData, comparisonData, hasPY, false);
            cogsSub.SectionKey = "COGS";
            items.Add(cogsSub);
            items.Add(MakeSeparator(colCount, hasPY));

            // Kept for GROSS PROFIT. It is computed only inside this block, so without COGS
            // categories it stays an empty array.
            cogsTotals = GetSectionTotals(ServicePLSectionType.CostOfGoodsSold, null, columns, periodData, false);
        }

        // ── GROSS PROFIT = Revenue - COGS ──
        items.Add(MakeGrandTotal("GROSS PROFIT", revenueTotals, cogsTotals, columns, periodData, comparisonData, hasPY, true));
        items.Add(MakeSeparator(colCount, hasPY));

        // ── Operating Expenses (sub-grouped by GroupName) ──
        var opexGroupNames = allClassifications
            .Where(c => c.C.Section == ServicePLSectionType.OperatingExpense && c.C.GroupName != null)
            .Select(c => c.C.GroupName!)
            .Distinct().OrderBy(g => g).ToList();

        // Running operating-expense totals across groups and ungrouped categories. They feed both
        // Total Operating Expenses and NET OPERATING INCOME, and stay zero when no operating
        // expense exists.
        var totalOpexPeriodAmounts = new decimal[colCount];
        var totalOpexCompAmounts = new decimal[colCount];
        bool hasOpexContent = false;

        // The header is added when any operating expense exists, even if no group rows end up
        // under it. Total Operating Expenses is added only when at least one group or ungrouped
        // category was emitted.
        if (allClassifications.Where(c => c.C.Section == ServicePLSectionType.OperatingExpense).ToList().Count > 0)
        {
            var opexHeader = MakeSectionHeader("OPERATING EXPENSES", colCount, hasPY);
            opexHeader.SectionKey = "OPEX";
            items.Add(opexHeader);

            foreach (var groupName in opexGroupNames)
            {
                var groupCats = allClassifications
                    .Where(c => c.C.Section == ServicePLSectionType.OperatingExpense && c.C.GroupName == groupName)
                    .Select(c => c.C.DisplayName).Distinct()
                    .OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToList();
                if (groupCats.Count == 0) continue;

                hasOpexContent = true;

                // Group headers and group subtotals carry a GroupKey as well as a SectionKey. They
                // therefore hide with a collapsed section but remain when only the group is
                // collapsed.
                var groupHeader = MakeGroupHeader(groupName, colCount, hasPY);
                groupHeader.SectionKey = "OPEX";
                groupHeader.GroupKey = groupName;
                items.Add(groupHeader);
                foreach (var cat in groupCats)
                {
                    // Indent 2 nests category lines under the group header, which sits at indent
                    // 1.
                    var line = MakeLineItem(cat, ServicePLSectionType.OperatingExpense, groupName, cat, columns, periodData, comparisonData, hasPY, 2, false);
                    if (!HasNonZeroAmounts(line, totalColIndex)) continue;
                    line.SectionKey = "OPEX";
                    line.GroupKey = groupName;
                    items.Add(line);
                }
                // A group subtotal is summed from all matching classifications rather than from
                // the kept lines. Without a comparison, a zero array stands in so the running sum
                // below needs no branch.
                var groupTotals = GetGroupTotals(ServicePLSectionType.OperatingExpense, groupName, columns, periodData, false);
                var groupCompTotals = hasPY ? GetGroupTotals(ServicePLSectionType.OperatingExpense, groupName, columns, comparisonData, false) : new decimal[colCount];
                items.Add(new ComparisonLineItem
                {
                    Name = "Total " + groupName,
                    IndentLevel = 1,
                    IsSubtotal = true,
                    SectionKey = "OPEX",
                    GroupKey = groupName,
                    PeriodAmounts = groupTotals.ToList(),
                    ComparisonAmounts = hasPY ? groupCompTotals.ToList() : new List<decimal>()
                });
                for (int i = 0; i < colCount; i++) { totalOpexPeriodAmounts[i] += groupTotals[i]; if (hasPY) totalOpexCompAmounts[i] += groupCompTotals[i]; }
            }

            // Operating expenses without a GroupName follow the groups directly under the section
            // header, at indent 1, with no group header or group subtotal.
            var ungroupedCats = allClassifications
                .Where(c => c.C.Section == ServicePLSectionType.OperatingExpense && c.C.GroupName == null)
                .Select(c => c.C.DisplayName).Distinct()
                .OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToList();
            foreach (var cat in ungroupedCats)
            {
                hasOpexContent = true;
                var line = MakeLineItem(cat, ServicePLSectionType.OperatingExpense, null, cat, columns, periodData, comparisonData, hasPY, 1, false);
                // Added to the running totals before the zero check; a skipped line is all zeros,
                // so the totals come out the same either way.
                for (int i = 0; i < colCount; i++) { totalOpexPeriodAmounts[i] += line.PeriodAmounts[i]; if (hasPY) totalOpexCompAmounts[i] += line.ComparisonAmounts[i]; }
                if (!HasNonZeroAmounts(line, totalColIndex)) continue;
                line.SectionKey = "OPEX";
                items.Add(line);
            }

            // Total Operating Expenses has no GroupKey, so it stays visible while the OPEX section
            // is collapsed.
            if (hasOpexContent)
            {
                items.Add(new ComparisonLineItem
                {
                    Name = "Total Operating Expenses",
                    IsSubtotal = true,
                    SectionKey = "OPEX",
                    PeriodAmounts = totalOpexPeriodAmounts.ToList(),
                    ComparisonAmounts = hasPY ? totalOpexCompAmounts.ToList() : new List<decimal>()
                });
            }
            items.Add(MakeSeparator(colCount, hasPY));
        }

        // ── NET OPERATING INCOME ──
        var grossProfit = ComputeGrossProfit(revenueTotals, cogsTotals);
        // NET OPERATING INCOME is gross profit minus operating expenses per column; for example,
        // revenue 5000, COGS 1200 and opex 2500 give 1300.
        var netOperating = new decimal[colCount];
        for (int i = 0; i < colCount; i++)
            netOperating[i] = grossProfit[i] - totalOpexPeriodAmounts[i];

        var totalCompGross = new decimal[colCount];
        var netOperatingComp = new decimal[colCount];
        if (hasPY)
        {
            // The comparison side is recomputed from comparisonData the same way. COGS comparison
            // totals are taken only when COGS categories exist, otherwise zeros.
            var revComp = GetSectionTotals(ServicePLSectionType.Revenue, null, columns, comparisonData, true);
            var cogsComp = cogsCategories.Count > 0 ? GetSectionTotals(ServicePLSectionType.CostOfGoodsSold, null, columns, comparisonData, false) : new decimal[colCount];
            totalCompGross = ComputeGrossProfit(revComp, cogsComp);
            for (int i = 0; i < colCount; i++)
                netOperatingComp[i] = totalCompGross[i] - totalOpexCompAmounts[i];
        }

        items.Add(new ComparisonLineItem
        {
            Name = "NET OPERATING INCOME",
            IsGrandTotal = true,
            PeriodAmounts = netOperating.ToList(),
            ComparisonAmounts = hasPY ? netOperatingComp.ToList() : new List<decimal>()
        });
        items.Add(MakeSeparator(colCount, hasPY));

        // ── Other Income / Expenses ──
        var otherIncomeCategories = allClassifications
            .Where(c => c.C.Section == ServicePLSectionType.OtherIncome)
            .Select(c => c.C.DisplayName).Distinct()
            .OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToList();
        var otherExpenseCategories = allClassifications
            .Where(c => c.C.Section == ServicePLSectionType.OtherExpense)
            .Select(c => c.C.DisplayName).Distinct()
            .OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToList();
        // Other rows are summed into these before the zero filter, as with ungrouped operating
        // expenses.
        var totalOtherPeriod = new decimal[colCount];
        var totalOtherComp = new decimal[colCount];
        if (otherIncomeCategories.Count > 0 || otherExpenseCategories.Count > 0)
        {
            var otherHeader = MakeSectionHeader("OTHER INCOME/EXPENSES", colCount, hasPY);
            otherHeader.SectionKey = "OTHER";
            items.Add(otherHeader);

            foreach (var cat in otherIncomeCategories)
            {
                // Other income is summed as signed amounts without negation, the same way revenue
                // is.
                var line = MakeLineItem(cat, ServicePLSectionType.OtherIncome, null, cat, columns, periodData, comparisonData, hasPY, 1, true);
                for (int i = 0; i < colCount; i++)
                {
                    totalOtherPeriod[i] += line.PeriodAmounts[i];
                    if (hasPY && i < line.ComparisonAmounts.Count) { totalOtherComp[i] += line.ComparisonAmounts[i]; }
                }
                if (!HasNonZeroAmounts(line, totalColIndex)) continue;
                line.SectionKey = "OTHER";
                items.Add(line);
            }
            foreach (var cat in otherExpenseCategories)
            {
                // keepSign leaves other expenses at their signed value instead of negating them,
                // so adding them to other income nets the two. Income 500 and an expense of -200
                // give a total of 300, which is then added to NET OPERATING INCOME.
                var line = MakeLineItem(cat, ServicePLSectionType.OtherExpense, null, cat, columns, periodData, comparisonData, hasPY, 1, false, true);
                for (int i = 0; i < colCount; i++)
                {
                    totalOtherPeriod[i] += line.PeriodAmounts[i];
                    if (hasPY && i < line.ComparisonAmounts.Count) { totalOtherComp[i] += line.ComparisonAmounts[i]; }
                }
                if (!HasNonZeroAmounts(line, totalColIndex)) continue;
                line.SectionKey = "OTHER";
                items.Add(line);
            }
            items.Add(new ComparisonLineItem
            {
                Name = "Total Other Income/Expenses",
                IsSubtotal = true,
                SectionKey = "OTHER",
                PeriodAmounts = totalOtherPeriod.ToList(),
                ComparisonAmounts = hasPY ? totalOtherComp.ToList() : new List<decimal>()
            });
            items.Add(MakeSeparator(colCount, hasPY));
        }

        // ── NET INCOME ──
        var netIncome = new decimal[colCount];
        var netIncomeComp = new decimal[colCount];
        // NET INCOME is NET OPERATING INCOME plus Total Other Income/Expenses per column. Without
        // an other section, the second term stays zero.
        for (int i = 0; i < colCount; i++)
        {
            netIncome[i] = netOperating[i] + totalOtherPeriod[i];
            if (hasPY) netIncomeComp[i] = netOperatingComp[i] + totalOtherComp[i];
        }

        items.Add(new ComparisonLineItem
        {
            Name = "NET INCOME",
            IsGrandTotal = true,
            PeriodAmounts = netIncome.ToList(),
            ComparisonAmounts = hasPY ? netIncomeComp.ToList() : new List<decimal>()
        });

        // Fill the TOTAL column of every data row as the sum of its period columns.
        FillTotalColumn(items, columns);

        return items;
    }

    /// <summary>
    /// Ensures the Total column = sum of all period columns (positive addition).
    /// Applied to every row except separators and headers.
    /// </summary>
    private void FillTotalColumn(List<ComparisonLineItem> lines, List<PeriodColumn> columns)
    {
        // The last column must be TOTAL; otherwise no row is changed.
        int totalIdx = columns.Count - 1;
        if (totalIdx < 0 || !columns[totalIdx].IsTotal) return;

        foreach (var line in lines)
        {
            // Headers and separators keep their zero TOTAL. Every other row, including subtotals
            // and grand totals, is overwritten, so any TOTAL value set earlier is replaced by the
            // column sum.
            if (line.IsSeparator || line.IsSectionHeader || line.IsGroupHeader) continue;
            // Rows whose amount list length differs from the column count are left unchanged.
            if (line.PeriodAmounts.Count != columns.Count) continue;

            decimal sum = 0;
            for (int i = 0; i < totalIdx; i++)
                sum += line.PeriodAmounts[i];
            line.PeriodAmounts[totalIdx] = sum;

            // The comparison TOTAL is filled only when the row has comparison data for every
            // column. Rows without a comparison keep their empty list.
            if (line.ComparisonAmounts.Count == columns.Count)
            {
                decimal compSum = 0;
                for (int i = 0; i < totalIdx; i++)
                    compSum += line.ComparisonAmounts[i];
                line.ComparisonAmounts[totalIdx] = compSum;
            }
        }
    }

    // ═══════════════════════════════════════════════════
    // COLLAPSE/EXPAND SUPPORT
    // ═══════════════════════════════════════════════════

    /// <summary>
    /// Toggles collapse state for a section or subgroup. Rebuilds the visible
    /// line set (ReportLines) and cell groups without mutating the source lines.
    /// </summary>
    public void ToggleSection(string key)
    {
        // Remove returns false when the key was not collapsed, so one call toggles: an absent key
        // becomes collapsed and a present one becomes expanded.
        if (!_collapsedSections.Remove(key))
            _collapsedSections.Add(key);

        // Both rebuilds are needed: the first picks the visible rows, and the second gives rows
        // that just reappeared fresh cell groups.
        RebuildVisibleLines();
        RebuildCellGroups();
    }

    /// <summary>
    /// Filters _fullReportLines through the collapse state into ReportLines. Syncs
    /// IsCollapsed flags on header lines so toggle buttons render the correct glyph.
    /// </summary>
    private void RebuildVisibleLines()
    {
        ReportLines.Clear();
        foreach (var line in _fullReportLines)
        {
            // IsCollapsed is refreshed on every header, including group headers hidden by a
            // collapsed section, so a group keeps its own state when its section is expanded
            // again.
            if (line.IsSectionHeader && line.SectionKey != null)
                line.IsCollapsed = _collapsedSections.Contains(line.SectionKey);
            else if (line.IsGroupHeader && line.GroupKey != null)
                line.IsCollapsed = _collapsedSections.Contains(line.GroupKey);

            if (ShouldShowLine(line))
                ReportLines.Add(line);
        }
    }

    /// <summary>
    /// Visibility rules:
    /// • Section headers and separators always show.
    /// • Grand totals (GROSS PROFIT, NET OPERATING INCOME, NET INCOME) always show.
    /// • Section subtotals (Total Revenue, Total COGS, Total OpEx aggregate, etc.)
    ///   stay visible while their section is collapsed — they are the
    ///   summary view of the hidden rows.
    /// • Line items, group headers and per-subgroup subtotals hide when their
    ///   section is collapsed; line items hide when their group is collapsed.
    /// </summary>
    private bool ShouldShowLine(ComparisonLineItem line)
    {
        if (line.IsSectionHeader ||
            line.IsGrandTotal ||
            line.IsSeparator) return true;

        // Collapsing "OPEX" hides group headers, category lines and per-group subtotals such as
        // "Total Payroll", which all carry a GroupKey. It keeps "Total Operating Expenses", whose
        // GroupKey is null.
        if (line.SectionKey != null && _collapsedSections.Contains(line.SectionKey))
        {
            // Keep section-level subtotals, hide their line items and group
            // headers/subtotals.
            if (line.IsSubtotal && line.GroupKey == null) return true;
            return false;
        }

        // Collapsing only a group such as "Payroll" keeps its header and its "Total Payroll" row
        // and hides the category lines under it.
        if (line.GroupKey != null && _collapsedSections.Contains(line.GroupKey))
        {
            // Keep group header and group subtotal, hide group's line items.
            if (line.IsGroupHeader || line.IsSubtotal) return true;
            return false;
        }

        return true;
    }

    // ═══════════════════════════════════════════════════
    // PERIOD CELL GROUP MANAGEMENT
    // ═══════════════════════════════════════════════════

    /// <summary>
    /// Rebuilds period cell groups (for sub-column analysis) when user toggles sub-columns.
    /// Also applies dynamic group width to PeriodColumns so header and cell columns align.
    /// </summary>
    private void RebuildCellGroups()
    {
        if (_isConstructing) return;

        // With no visible rows there is nothing to rebuild, and the widths on PeriodColumns are
        // left as they were.
        if (ReportLines.Count == 0) return;

        var hasPY = ShowPriorYear;
        // Width of one period's column group; with prior year and percent change on, it is 120 +
        // 100 + 80 = 300.
        var groupWidth = CyColumnWidth
                         + (ShowPriorYear ? PyColumnWidth : 0)
                         + (ShowDollarChange ? DollarChangeColumnWidth : 0)
                         + (ShowPercentChange ? PercentChangeColumnWidth : 0)
                         + (ShowPercentOfIncome ? PercentOfIncomeColumnWidth : 0);

        // "PP" or "PY" from the selected option, an empty string for no comparison, and "PY" when
        // nothing is selected.
        var compLabel = SelectedComparisonOption?.ColumnLabel ?? "PY";

        // Sync PeriodColumns so the header renders with the right widths and labels.
        var updatedPeriodCols = PeriodColumns.ToList();
        // Columns are removed and re-added after being updated in place, so the bound collection
        // raises change notifications carrying the new widths and labels.
        PeriodColumns.Clear();
        foreach (var pc in updatedPeriodCols)
        {
            pc.GroupWidth = groupWidth;
            pc.ShowPriorYear = hasPY;
            pc.ComparisonLabel = compLabel;
            pc.ShowDollarChange = ShowDollarChange;
            pc.ShowPercentChange = ShowPercentChange;
            pc.ShowPercentOfIncome = ShowPercentOfIncome;
            PeriodColumns.Add(pc);
        }

        // Rows are likewise re-added with new cell groups. Only visible rows are processed here;
        // hidden rows get theirs when ToggleSection shows them again.
        var lines = ReportLines.ToList();
        ReportLines.Clear();

        foreach (var line in lines)
        {
            // Headers and separators also get cell groups, and IsDataRow lets the view tell them
            // apart from amount rows.
            var isDataRow = !line.IsSeparator && !line.IsSectionHeader && !line.IsGroupHeader;
            var cellGroups = new List<PeriodCellGroup>();

            for (int i = 0; i < line.PeriodAmounts.Count; i++)
            {
                var current = line.PeriodAmounts[i];
                // Without a comparison, prior is 0, so the dollar change equals the current
                // amount.
                var prior = hasPY && i < line.ComparisonAmounts.Count ? line.ComparisonAmounts[i] : 0m;
                var change = current - prior;
                // The difference is divided by the absolute prior value, so the sign follows the
                // direction of change. Current 150 and prior -100 give (150 + 100) / 100 × 100 =
                // 250. A zero prior gives null, which displays blank.
                var percentChange = prior != 0 ? ((current - prior) / Math.Abs(prior)) * 100 : (decimal?)null;
                // Percent of income uses the same column's revenue; 300 against revenue of 1200
                // gives 25, and zero revenue gives null.
                var totalRevenue = i < _totalRevenuePerColumn.Length ? _totalRevenuePerColumn[i] : 0;
                var percentOfIncome = totalRevenue != 0 ? (current / totalRevenue) * 100 : (decimal?)null;

                cellGroups.Add(new PeriodCellGroup
                {
                    CurrentAmount = current,
                    PriorYearAmount = prior,
                    ShowPriorYear = hasPY,
                    IsDataRow = isDataRow,
                    DollarChange = change,
                    PercentChange = percentChange,
                    PercentOfIncome = percentOfIncome,
                    ShowDollarChange = ShowDollarChange,
                    ShowPercentChange = ShowPercentChange,
                    ShowPercentOfIncome = ShowPercentOfIncome
                });
            }

            line.PeriodCellGroups = cellGroups;
            ReportLines.Add(line);
        }
    }

    // ═══════════════════════════════════════════════════
    // P&L SECTION CALCULATIONS
    // ═══════════════════════════════════════════════════

    /// <summary>
    /// Computes revenue minus COGS per column.
    /// </summary>
    private static decimal[] ComputeGrossProfit(decimal[] revenue, decimal[] cogs)
    {
        // The result length follows revenue, and a shorter or empty COGS array counts as zero;
        // revenue [1000, 0] with no COGS gives [1000, 0].
        var result = new decimal[revenue.Length];
        for (int i = 0; i < revenue.Length; i++)
            result[i] = revenue[i] - (i < cogs.Length ? cogs[i] : 0);
        return result;
    }

    /// <summary>
    /// Computes the section totals per column. Revenue uses the signed amount directly;
    /// cost/expense sections negate the signed amount so they display as positive magnitudes.
    /// The TOTAL column is left at zero.
    /// </summary>
    private decimal[] GetSectionTotals(ServicePLSectionType section, string? groupName, List<PeriodColumn> columns,
        Dictionary<int, List<(PLClassification C, decimal Amount)>> data, bool isPositiveNatural)
    {
        // The TOTAL index and any column absent from data stay 0. Costs are negated per entry, so
        // signed -250 and -50 in one column give 300.
        var totals = new decimal[columns.Count];
        for (int i = 0; i < columns.Count; i++)
        {
            if (columns[i].IsTotal)
            {
                continue;
            }

            if (!data.ContainsKey(i)) continue;

            // A null groupName takes the whole section; a name narrows the sum to that group.
            var filtered = data[i]
                .Where(c => c.C.Section == section && (groupName == null || c.C.GroupName == groupName));
            totals[i] = isPositiveNatural ? filtered.Sum(c => c.Amount) : filtered.Sum(c => -c.Amount);
        }
        return totals;
    }

    /// <summary>
    /// Same sum as GetSectionTotals, with the group name required.
    /// </summary>
    private decimal[] GetGroupTotals(ServicePLSectionType section, string groupName, List<PeriodColumn> columns,
        Dictionary<int, List<(PLClassification C, decimal Amount)>> data, bool isPositiveNatural) => GetSectionTotals(section, groupName, columns, data, isPositiveNatural);

    /// <summary>
    /// Amounts are matched by section and display name, and by group when one is given, so source
    /// categories sharing a display name merge into one row. When keepSign is true it overrides
    /// isPositiveNatural.
    /// </summary>
    private ComparisonLineItem MakeLineItem(string name, ServicePLSectionType section, string? groupName,
        string displayName, List<PeriodColumn> columns,
        Dictionary<int, List<(PLClassification C, decimal Amount)>> periodData,
        Dictionary<int, List<(PLClassification C, decimal Amount)>> comparisonData,
        bool hasPY, int indent, bool isPositiveNatural, bool keepSign = false)
    {
        // Sum by display name to merge categories with the same name.
        var periodAmounts = new decimal[columns.Count];
        var compAmounts = new decimal[columns.Count];

        for (int i = 0; i < columns.Count; i++)
        {
            if (columns[i].IsTotal) continue;

            if (periodData.ContainsKey(i))
            {
                var filtered = periodData[i]
                    .Where(c => c.C.Section == section && c.C.DisplayName == displayName && (groupName == null || c.C.GroupName == groupName));
                periodAmounts[i] = keepSign
                    ? filtered.Sum(c => c.Amount)
                    : (isPositiveNatural ? filtered.Sum(c => c.Amount) : filtered.Sum(c => -c.Amount));
            }

            // Comparison amounts are filled only when hasPY is true; otherwise the row gets an
            // empty ComparisonAmounts list.
            if (hasPY && comparisonData.ContainsKey(i))
            {
                var filtered = comparisonData[i]
                    .Where(c => c.C.Section == section && c.C.DisplayName == displayName && (groupName == null || c.C.GroupName == groupName));
                compAmounts[i] = keepSign
                    ? filtered.Sum(c => c.Amount)
                    : (isPositiveNatural ? filtered.Sum(c => c.Amount) : filtered.Sum(c => -c.Amount));
            }
        }

        return new ComparisonLineItem
        {
            Name = name,
            IndentLevel = indent,
            PeriodAmounts = periodAmounts.ToList(),
            ComparisonAmounts = hasPY ? compAmounts.ToList() : new List<decimal>()
        };
    }

    /// <summary>
    /// The subtotal uses the same sign rule as its section's lines, so it equals their sum plus any
    /// lines dropped as all-zero.
    /// </summary>
    private ComparisonLineItem MakeSubtotal(string name, ServicePLSectionType section, string? groupName,
        List<PeriodColumn> columns,
        Dictionary<int, List<(PLClassification C, decimal Amount)>> periodData,
        Dictionary<int, List<(PLClassification C, decimal Amount)>> comparisonData,
        bool hasPY, bool isPositiveNatural)
    {
        var periodTotals = GetSectionTotals(section, groupName, columns, periodData, isPositiveNatural);
        var compTotals = hasPY
            ? GetSectionTotals(section, groupName, columns, comparisonData, isPositiveNatural)
            : new decimal[columns.Count];

        return new ComparisonLineItem
        {
            Name = name,
            IsSubtotal = true,
            PeriodAmounts = periodTotals.ToList(),
            ComparisonAmounts = hasPY ? compTotals.ToList() : new List<decimal>()
        };
    }

    /// <summary>
    /// Period values combine the two passed arrays by subtraction or addition. The comparison side
    /// is always recomputed as revenue and COGS from comparisonData, whatever arrays were passed,
    /// and an empty totalsB makes the COGS comparison zero.
    /// </summary>
    private ComparisonLineItem MakeGrandTotal(string name, decimal[] totalsA, decimal[] totalsB,
        List<PeriodColumn> columns,
        Dictionary<int, List<(PLClassification C, decimal Amount)>> periodData,
        Dictionary<int, List<(PLClassification C, decimal Amount)>> comparisonData,
        bool hasPY, bool subtract)
    {
        var colCount = columns.Count;
        var periodTotals = new decimal[colCount];
        for (int i = 0; i < colCount; i++)
        {
            periodTotals[i] = subtract
                ? totalsA[i] - (i < totalsB.Length ? totalsB[i] : 0)
                : totalsA[i] + (i < totalsB.Length ? totalsB[i] : 0);
        }

        var compTotals = new decimal[colCount];
        if (hasPY)
        {
            var cA = GetSectionTotals(ServicePLSectionType.Revenue, null, columns, comparisonData, true);
            var cB = totalsB.Length > 0 ? GetSectionTotals(ServicePLSectionType.CostOfGoodsSold, null, columns, comparisonData, false) : new decimal[colCount];
            for (int i = 0; i < colCount; i++)
            {
                compTotals[i] = subtract
                    ? cA[i] - (i < cB.Length ? cB[i] : 0)
                    : cA[i] + (i < cB.Length ? cB[i] : 0);
            }
        }

        return new ComparisonLineItem
        {
            Name = name,
            IsGrandTotal = true,
            PeriodAmounts = periodTotals.ToList(),
            ComparisonAmounts = hasPY ? compTotals.ToList() : new List<decimal>()
        };
    }

    /// <summary>
    /// Checks whether a P&L line item has any non-zero amounts across all visible columns.
    /// Skips the TOTAL column since it only aggregates monthly values.
    /// </summary>
    private static bool HasNonZeroAmounts(ComparisonLineItem item, int totalColumnIndex)
    {
        // A row counts as non-zero if any period or comparison column other than TOTAL is
        // non-zero, so a category present only in the comparison range is still shown.
        for (int i = 0; i < item.PeriodAmounts.Count; i++)
        {
            if (i == totalColumnIndex) continue;
            if (item.PeriodAmounts[i] != 0) return true;
        }
        for (int i = 0; i < item.ComparisonAmounts.Count; i++)
        {
            if (i == totalColumnIndex) continue;
            if (item.ComparisonAmounts[i] != 0) return true;
        }
        return false;
    }

    /// <summary>
    /// Headers and separators carry zero lists sized like data rows, so RebuildCellGroups and the
    /// exports can walk every row the same way.
    /// </summary>
    private static ComparisonLineItem MakeSectionHeader(string name, int colCount, bool hasPY)
    {
        return new ComparisonLineItem
        {
            Name = name,
            IsSectionHeader = true,
            PeriodAmounts = Enumerable.Repeat(0m, colCount).ToList(),
            ComparisonAmounts = hasPY ? Enumerable.Repeat(0m, colCount).ToList() : new List<decimal>()
        };
    }

    private static ComparisonLineItem MakeGroupHeader(string name, int colCount, bool hasPY)
    {
        return new ComparisonLineItem
        {
            Name = name,
            IsGroupHeader = true,
            IndentLevel = 1,
            PeriodAmounts = Enumerable.Repeat(0m, colCount).ToList(),
            ComparisonAmounts = hasPY ? Enumerable.Repeat(0m, colCount).ToList() : new List<decimal>()
        };
    }

    private static ComparisonLineItem MakeSeparator(int colCount, bool hasPY)
    {
        return new ComparisonLineItem
        {
            Name = string.Empty,
            IsSeparator = true,
            PeriodAmounts = Enumerable.Repeat(0m, colCount).ToList(),
            ComparisonAmounts = hasPY ? Enumerable.Repeat(0m, colCount).ToList() : new List<decimal>()
        };
    }

    // ═══════════════════════════════════════════════════
    // SORT SUPPORT
    // ═══════════════════════════════════════════════════

    protected override void ApplyCurrentSort()
    {
        // P&L comparison has fixed sort order
    }

    protected override void RestoreDefaultSort()
    {
        // P&L comparison has fixed sort order
    }

    // ═══════════════════════════════════════════════════
    // IReportPrintable IMPLEMENTATION
    // ═══════════════════════════════════════════════════

    protected override async Task PerformExportAsync(ExportFormat format)
    {
        // CSV is written here; every other format goes to the base export.
        if (format == ExportFormat.Csv)
        {
            await ExportToCsvAsync();
            return;
        }

        await base.PerformExportAsync(format);
    }

    private async Task ExportToCsvAsync()
    {
        var sb = new System.Text.StringBuilder();
        var periodType = SelectedPeriodDisplay?.DisplayName ?? "Monthly";
        sb.AppendLine("Profit & Loss - Comparison");
        sb.AppendLine($"Period: {StartDate:MMM d, yyyy} - {EndDate:MMM d, yyyy} ({periodType})");
        sb.AppendLine();

        // Header row
        var headerCells = new List<string> { "Category" };
        // Header cells repeat per column in the same order as the row cells below: current value,
        // then comparison, dollar change, percent change and percent of revenue, each only when
        // enabled.
        foreach (var col in PeriodColumns)
        {
            headerCells.Add(col.Label);
            if (ShowPriorYear) headerCells.Add(col.Label + " (PY)");
            if (ShowDollarChange) headerCells.Add(col.Label + " ($ Chg)");
            if (ShowPercentChange) headerCells.Add(col.Label + " (% Chg)");
            if (ShowPercentOfIncome) headerCells.Add(col.Label + " (% Rev)");
        }
        sb.AppendLine(string.Join(",", headerCells));

        foreach (var line in ReportLines)
        {
            // Separators become blank lines in the file.
            if (line.IsSeparator) { sb.AppendLine(); continue; }

            var indent = new string(' ', line.IndentLevel * 2);
            // Names are wrapped in quotes with embedded quotes doubled, so commas in a category
            // name stay within one cell. Indentation is two spaces per level, inside the quotes.
            var safeName = line.Name.Replace("\"", "\"\"");
            var cells = new List<string> { $"\"{indent}{safeName}\"" };

            // Values come from PeriodCellGroups, so the CSV reflects the last RebuildCellGroups.
            // Invariant culture keeps the decimal point fixed, and null percentages become empty
            // cells.
            for (int i = 0; i < line.PeriodCellGroups.Count; i++)
            {
                var group = line.PeriodCellGroups[i];
                cells.Add(group.CurrentAmount.ToString("F2", CultureInfo.InvariantCulture));
                if (ShowPriorYear) cells.Add(group.PriorYearAmount.ToString("F2", CultureInfo.InvariantCulture));
                if (ShowDollarChange) cells.Add(group.DollarChange.ToString("F2", CultureInfo.InvariantCulture));
                if (ShowPercentChange) cells.Add(group.PercentChange?.ToString("F1", CultureInfo.InvariantCulture) ?? "");
                if (ShowPercentOfIncome) cells.Add(group.PercentOfIncome?.ToString("F1", CultureInfo.InvariantCulture) ?? "");
            }

            sb.AppendLine(string.Join(",", cells));
        }

        // The file goes under Documents/RenlaRa/Reports with a timestamped name and is then opened
        // with the shell's default handler.
        var reportsFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "RenlaRa", "Reports");
        Directory.CreateDirectory(reportsFolder);
        var fileName = $"PL_Comparison_{DateTime.Now:yyyyMMdd_HHmmss}.csv";
        var filePath = Path.Combine(reportsFolder, fileName);

        await File.WriteAllTextAsync(filePath, sb.ToString());
        Process.Start(new ProcessStartInfo { FileName = filePath, UseShellExecute = true });
    }

    protected override RenlaRa.Desktop.Services.Reporting.ReportLayoutInfo? GetLayoutInfo()
    {
        // Layout depends only on the column headers and the comparison flag, so a document built
        // with no rows and no company name is enough to measure it.
        if (PeriodColumns.Count == 0)
            return null;

        var columnHeaders = PeriodColumns.Select(c => c.Label).ToList();

        // Create document with sample data to calculate layout
        var sampleData = new ProfitLossComparisonReportData
        {
            ShowPriorYear = ShowPriorYear,
            ColumnHeaders = columnHeaders
        };

        var document = new ProfitLossComparisonReportDocument(sampleData, null);
        return document.GetLayoutInfo();
    }

    protected override byte[] GenerateScaledPdfBytes(
        RenlaRa.Desktop.Services.Reporting.ScalingResult scalingResult,
        RenlaRa.Desktop.Services.PaperSize paperSize,
        RenlaRa.Desktop.Services.PageOrientation orientation,
        RenlaRa.Desktop.Services.PageMargins margins)
    {
        // A null result from BuildReportData means no columns or rows are loaded.
        var reportData = BuildReportData();
        if (reportData == null)
            return null!;

        // Column groups: each group of time period columns is composed on its own page
        if (scalingResult.ColumnGroups != null && scalingResult.ColumnGroups.Count > 1)
        {
            // With several column groups, one document per group index is composed into the same
            // container. The result is a single PDF in which each group of period columns is laid
            // out separately from the same data.
            return Document.Create(container =>
            {
                for (int i = 0; i < scalingResult.ColumnGroups!.Count; i++)
                {
                    var groupDocument = new ProfitLossComparisonReportDocument(reportData, ReportCompanyName);
                    groupDocument.ConfigurePageLayout(paperSize, orientation, margins);
                    groupDocument.ConfigureScaling(scalingResult, i);
                    groupDocument.Compose(container);
                }
            }).GeneratePdf();
        }

        // Apply scaling settings and generate PDF (standard scale)
        var document = new ProfitLossComparisonReportDocument(reportData, ReportCompanyName);

        // Configure page layout for export
        document.ConfigurePageLayout(paperSize, orientation, margins);

        // Apply scaling settings to document
        document.ConfigureScaling(scalingResult);

        return document.GeneratePdf();
    }

    /// <summary>
    /// Builds the report data object for PDF generation.
    /// </summary>
    private ProfitLossComparisonReportData? BuildReportData()
    {
        // Columns and rows are both required. The PDF mirrors the visible rows, so collapsed
        // sections print collapsed.
        if (PeriodColumns.Count == 0 || ReportLines.Count == 0)
            return null;

        // Separators are dropped. Amounts refers to the row's own PeriodAmounts list, and the
        // analysis lists are read from PeriodCellGroups, so cell groups must be current.
        // Comparison headers use the "(PY)" suffix for either comparison option.
        var reportData = new ProfitLossComparisonReportData
        {
            Title = ReportTitle,
            StartDate = StartDate,
            EndDate = EndDate,
            PeriodType = SelectedPeriodDisplay?.DisplayName ?? "Monthly",
            ShowPriorYear = ShowPriorYear,
            ShowDollarChange = ShowDollarChange,
            ShowPercentChange = ShowPercentChange,
            ShowPercentOfIncome = ShowPercentOfIncome,
            ColumnHeaders = PeriodColumns.Select(c => c.Label).ToList(),
            ComparisonColumnHeaders = ShowPriorYear
                ? PeriodColumns.Select(c => c.IsTotal ? "TOTAL (PY)" : $"{c.Label} (PY)").ToList()
                : null,
            Lines = ReportLines.Where(l => !l.IsSeparator).Select(line => new ComparisonReportLine
            {
                Name = line.Name,
                IndentLevel = line.IndentLevel,
                IsSectionHeader = line.IsSectionHeader,
                IsSubtotal = line.IsSubtotal,
                IsGrandTotal = line.IsGrandTotal,
                Amounts = line.PeriodAmounts,
                ComparisonAmounts = ShowPriorYear ? line.ComparisonAmounts : null,
                DollarChanges = ShowDollarChange ? line.PeriodCellGroups.Select(g => g.DollarChange).ToList() : null,
                PercentChanges = ShowPercentChange ? line.PeriodCellGroups.Select(g => g.PercentChange).ToList() : null,
                PercentOfIncomes = ShowPercentOfIncome ? line.PeriodCellGroups.Select(g => g.PercentOfIncome).ToList() : null
            }).ToList()
        };

        return reportData;
    }

    protected override byte[]? GeneratePdfBytes()
    {
        // Unscaled PDF from the same report data, returning null when nothing is loaded.
        var reportData = BuildReportData();
        if (reportData == null)
            return null;

        // Generate PDF using QuestPDF with company name from branding
        var document = new ProfitLossComparisonReportDocument(reportData, ReportCompanyName);

        return document.GeneratePdf();
    }
}
