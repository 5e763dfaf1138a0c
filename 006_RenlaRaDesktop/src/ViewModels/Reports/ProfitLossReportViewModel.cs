/*
 * Builds a profit and loss statement for the report's date range, optionally beside a prior-period
 * or prior-year comparison, and serves it to the view, CSV export and PDF output.
 * LoadReportDataAsync fetches transactions for both ranges, drops transfers and uncategorized rows
 * through the classification service, and turns the rest into revenue, cost of goods sold, grouped
 * operating expense and other lines. It then sums these into gross profit, operating income and
 * net income. All results land in observable properties and collections that are cleared and
 * refilled on every load, and changing the comparison choice calls RefreshDataAsync unless
 * _isConstructing is set. The export, print-orientation and PDF overrides read only those stored
 * properties, so they reflect the last load.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Reports.Services;
using RenlaRa.Application.Transactions.DTOs;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.Services.Reporting;
using RenlaRa.Desktop.Services.Reporting.Documents;
using RenlaRa.Application.Export.Models;
using ServicePLSectionType = RenlaRa.Application.Reports.Services.PLSectionType;

namespace RenlaRa.Desktop.ViewModels.Reports;

public partial class ProfitLossReportViewModel : ReportViewModelBase
{
    /// <summary>
    /// Changing the selected comparison also raises notifications for the two derived column
    /// properties below, and its partial change handler starts a refresh.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowComparisonColumn))]
    [NotifyPropertyChangedFor(nameof(ComparisonColumnHeader))]
    private ComparisonPeriodItem? _selectedComparisonPeriod;

    [ObservableProperty] private bool _showComparisonEnabled = true;
    [ObservableProperty] private bool _showPercentageChange = true;

    /// <summary>False when comparison is disabled or "No Comparison" is selected — drives column visibility.</summary>
    public bool ShowComparisonColumn => ShowComparisonEnabled && (SelectedComparisonPeriod is null or { Type: not PLComparisonType.None });

    /// <summary>Display name of the selected comparison window, e.g. "Prior Period" — used as the column header.</summary>
    public string ComparisonColumnHeader => SelectedComparisonPeriod?.DisplayName ?? "Comparison";

    /// <summary>
    /// Each current figure is paired with a nullable comparison figure, which stays null when no
    /// comparison is selected or the comparison range produced no classified rows; margin percents
    /// are 0 when current revenue is not positive.
    /// </summary>
    [ObservableProperty] private decimal _totalRevenue;
    [ObservableProperty] private decimal? _comparisonTotalRevenue;
    [ObservableProperty] private decimal _totalCogs;
    [ObservableProperty] private decimal? _comparisonTotalCogs;
    [ObservableProperty] private decimal _grossProfit;
    [ObservableProperty] private decimal? _comparisonGrossProfit;
    [ObservableProperty] private decimal _grossMarginPercent;
    [ObservableProperty] private decimal? _comparisonGrossMarginPercent;
    [ObservableProperty] private decimal _totalOperatingExpenses;
    [ObservableProperty] private decimal? _comparisonTotalOperatingExpenses;
    [ObservableProperty] private decimal _operatingIncome;
    [ObservableProperty] private decimal? _comparisonOperatingIncome;
    [ObservableProperty] private decimal _operatingMarginPercent;
    [ObservableProperty] private decimal? _comparisonOperatingMarginPercent;
    [ObservableProperty] private decimal _totalOther;
    [ObservableProperty] private decimal? _comparisonTotalOther;
    [ObservableProperty] private decimal _netIncome;
    [ObservableProperty] private decimal? _comparisonNetIncome;
    [ObservableProperty] private decimal _netMarginPercent;
    [ObservableProperty] private decimal? _comparisonNetMarginPercent;
    /// <summary>
    /// Change percents are null when the comparison figure is null or zero.
    /// </summary>
    [ObservableProperty] private decimal? _revenueChangePercent;
    [ObservableProperty] private decimal? _grossProfitChangePercent;
    [ObservableProperty] private decimal? _operatingIncomeChangePercent;
    [ObservableProperty] private decimal? _netIncomeChangePercent;
    /// <summary>
    /// Filled at the end of each load from StartDate and EndDate.
    /// </summary>
    [ObservableProperty] private string _periodLabel = string.Empty;
    /// <summary>
    /// Setting the line also refreshes HasSelectedLine and ShowLineDetail; the detail panel appears
    /// only for lines that carry transactions.
    /// </summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(HasSelectedLine), nameof(ShowLineDetail))]
    private PLLineItemViewModel? _selectedLine;
    public bool HasSelectedLine => SelectedLine is not null;
    public bool ShowLineDetail => SelectedLine is not null && SelectedLine.HasTransactions;
    /// <summary>
    /// Set on each load from whether the section produced any line; the CSV export writes the
    /// section only when true.
    /// </summary>
    [ObservableProperty] private bool _hasCogsItems;
    [ObservableProperty] private bool _hasOtherItems;

    /// <summary>
    /// Refilled by LoadReportDataAsync through Clear then Add, so bindings keep the same collection
    /// instances across loads.
    /// </summary>
    public ObservableCollection<PLLineItemViewModel> RevenueLines { get; } = [];
    public ObservableCollection<PLLineItemViewModel> CogsLines { get; } = [];
    public ObservableCollection<PLExpenseGroupViewModel> OperatingExpenseGroups { get; } = [];
    public ObservableCollection<PLLineItemViewModel> OtherLines { get; } = [];
    /// <summary>
    /// Holds the three fixed comparison choices built in the constructor.
    /// </summary>
    public ObservableCollection<ComparisonPeriodItem> ComparisonPeriods { get; } = [];

    /// <summary>
    /// Section expansion flags; loads never reset them.
    /// </summary>
    [ObservableProperty] private bool _isRevenueExpanded = true;
    [ObservableProperty] private bool _isCogsExpanded = true;
    [ObservableProperty] private bool _isOpExExpanded = true;
    [ObservableProperty] private bool _isOtherExpanded = true;

    /// <summary>
    /// Expense-group names the user has explicitly collapsed. Persists across
    /// period re-loads (LoadReportDataAsync rebuilds OperatingExpenseGroups) without
    /// being cleared by anything except the user themselves.
    /// </summary>
    private readonly HashSet<string> _collapsedGroupNames = new();

    /// <summary>
    /// Already-built group view models are not updated here; the set is read when
    /// LoadReportDataAsync rebuilds the groups and sets each group's IsExpanded.
    /// </summary>
    public void ToggleExpenseGroup(string groupName)
    {
        // Remove returns false when the name was absent, and only then is it added, so each call
        // flips the group between collapsed and expanded.
        if (!_collapsedGroupNames.Remove(groupName))
            _collapsedGroupNames.Add(groupName);
    }

    /// <summary>
    /// Only the classification service is required; the other services are optional and go to the
    /// base. The comparison list is built here, so SelectedComparisonPeriod already holds Prior
    /// Period before the first load.
    /// </summary>
    public ProfitLossReportViewModel(
        IMediator mediator,
        IProfitLossClassificationService classificationService,
        INavigationService? navigationService = null,
        IDesktopSettingsService? settingsService = null,
        ICacheInvalidationService? cacheInvalidationService = null)
        : base(mediator, navigationService, settingsService, cacheInvalidationService)
    {
        _classificationService = classificationService;
        ReportTitle = "Profit & Loss Statement";
        InitializeComparisonPeriods();
    }

    /// <summary>
    /// Clears first so the list holds exactly these three entries, then defaults the selection to
    /// Prior Period; setting it runs OnSelectedComparisonPeriodChanged.
    /// </summary>
    private void InitializeComparisonPeriods()
    {
        ComparisonPeriods.Clear();
        ComparisonPeriods.Add(new ComparisonPeriodItem { Type = PLComparisonType.None, DisplayName = "No Comparison" });
        ComparisonPeriods.Add(new ComparisonPeriodItem { Type = PLComparisonType.PriorPeriod, DisplayName = "Prior Period" });
        ComparisonPeriods.Add(new ComparisonPeriodItem { Type = PLComparisonType.SamePeriodLastYear, DisplayName = "Same Period Last Year" });

        SelectedComparisonPeriod = ComparisonPeriods.FirstOrDefault(p => p.Type == PLComparisonType.PriorPeriod);
    }

    /// <summary>
    /// Reloads the report on each comparison change except while _isConstructing is set.
    /// </summary>
    partial void OnSelectedComparisonPeriodChanged(ComparisonPeriodItem? value)
    {
        if (!_isConstructing)
            RefreshDataAsync();
    }

    /// <summary>
    /// ShowComparisonEnabled carries no NotifyPropertyChangedFor attribute, so this handler raises
    /// the change for ShowComparisonColumn.
    /// </summary>
    partial void OnShowComparisonEnabledChanged(bool value) => OnPropertyChanged(nameof(ShowComparisonColumn));

    private readonly IProfitLossClassificationService _classificationService;

    /// <summary>
    /// Picks the comparison range, loads and classifies both ranges, builds each section and
    /// derives the subtotals before writing anything to the bound properties, so a failure before
    /// the write phase leaves the previous report on screen.
    /// </summary>
    protected override async Task LoadReportDataAsync()
    {
        var start = StartDate;
        var end = EndDate;

        DateTime? comparisonStart = null;
        DateTime? comparisonEnd = null;

        if (SelectedComparisonPeriod?.Type == PLComparisonType.PriorPeriod)
        {
            // The prior period ends the day before start and goes back the same number of whole
            // days; example: 1 to 31 March gives a duration of 30 days, comparisonEnd 28 February
            // in a non-leap year and comparisonStart 29 January, a 31-day window like March.
            // duration.Days drops any fraction of a day.
            var duration = end - start;
            comparisonEnd = start.AddDays(-1);
            comparisonStart = comparisonEnd.Value.AddDays(-duration.Days);
        }
        else if (SelectedComparisonPeriod?.Type == PLComparisonType.SamePeriodLastYear)
        {
            // AddYears keeps month and day, moving 29 February to 28 February.
            comparisonStart = start.AddYears(-1);
            comparisonEnd = end.AddYears(-1);
        }

        // The current range is fetched first; the comparison fetch runs only when a range was
        // chosen, otherwise an empty list is used so later steps need no null checks.
        var currentTransactions = await GetTransactionsForPeriod(DateOnly.FromDateTime(start), DateOnly.FromDateTime(end));
        IReadOnlyList<TransactionListItemDto> comparisonTransactions;
        if (comparisonStart.HasValue && comparisonEnd.HasValue)
            comparisonTransactions = await GetTransactionsForPeriod(DateOnly.FromDateTime(comparisonStart.Value), DateOnly.FromDateTime(comparisonEnd.Value));
        else
            comparisonTransactions = new List<TransactionListItemDto>();

        var currentClassified = ClassifyTransactions(currentTransactions);
        var comparisonClassified = ClassifyTransactions(comparisonTransactions);
        // Comparison presence is decided by classified rows, not by the selection: a comparison
        // range whose transactions are all transfers or uncategorized yields null comparison
        // totals, as with No Comparison.
        var hasComparison = comparisonClassified.Count > 0;

        var revenueLines = BuildSectionLines(currentClassified, comparisonClassified, ServicePLSectionType.Revenue, ViewModels.Reports.PLSectionType.Revenue, false);
        var totalRevenue = revenueLines.Sum(l => l.CurrentAmount);
        // A line's missing comparison amount counts as 0 here; all four comparison section totals
        // share hasComparison, so they are either all null or all set.
        decimal? compRevenue = hasComparison ? revenueLines.Sum(l => l.ComparisonAmount ?? 0m) : null;

        // COGS amounts are negated (negateAmount true) so they can be subtracted from revenue;
        // revenue keeps stored signs.
        var cogsLines = BuildSectionLines(currentClassified, comparisonClassified, ServicePLSectionType.CostOfGoodsSold, ViewModels.Reports.PLSectionType.CostOfGoodsSold, true);
        var totalCogs = cogsLines.Sum(l => l.CurrentAmount);
        decimal? compCogs = hasComparison ? cogsLines.Sum(l => l.ComparisonAmount ?? 0m) : null;

        var opExpGroups = BuildOperatingExpenseGroups(currentClassified, comparisonClassified);
        var totalOpEx = opExpGroups.SelectMany(g => g.Items).Sum(i => i.CurrentAmount);
        decimal? compOpEx = hasComparison ? opExpGroups.SelectMany(g => g.Items).Sum(i => i.ComparisonAmount ?? 0m) : null;

        var otherLines = BuildOtherLines(currentClassified, comparisonClassified);
        var totalOther = otherLines.Sum(l => l.CurrentAmount);
        decimal? compOther = hasComparison ? otherLines.Sum(l => l.ComparisonAmount ?? 0m) : null;

        // Income cascade: gross = revenue minus COGS, operating = gross minus operating expenses,
        // net = operating plus other. Example: revenue 1000, COGS rows totalling -300 (negated to
        // 300), operating expense rows -200 (negated to 200) and other lines +50 give gross 700,
        // operating 500, net 550.
        var grossProfit = totalRevenue - totalCogs;
        decimal? compGrossProfit = compRevenue.HasValue && compCogs.HasValue ? compRevenue.Value - compCogs.Value : null;

        var operatingIncome = grossProfit - totalOpEx;
        decimal? compOperatingIncome = compGrossProfit.HasValue && compOpEx.HasValue ? compGrossProfit.Value - compOpEx.Value : null;

        var netIncome = operatingIncome + totalOther;
        decimal? compNetIncome = compOperatingIncome.HasValue && compOther.HasValue ? compOperatingIncome.Value + compOther.Value : null;

        // Each row is wrapped in a PLLineItemViewModel given SelectLineCommand, so clicking a row
        // routes back to SelectLine.
        RevenueLines.Clear();
        foreach (var rl in revenueLines)
            RevenueLines.Add(new PLLineItemViewModel(rl, SelectLineCommand));
        TotalRevenue = totalRevenue;
        ComparisonTotalRevenue = compRevenue;

        CogsLines.Clear();
        foreach (var cl in cogsLines)
            CogsLines.Add(new PLLineItemViewModel(cl, SelectLineCommand));
        TotalCogs = totalCogs;
        ComparisonTotalCogs = compCogs;
        HasCogsItems = cogsLines.Any();

        GrossProfit = grossProfit;
        ComparisonGrossProfit = compGrossProfit;
        // Margins divide by current revenue and fall back to 0 when revenue is zero or negative,
        // while comparison margins become null instead; example: gross 700 on revenue 1000 gives
        // 70.
        GrossMarginPercent = totalRevenue > 0 ? (grossProfit / totalRevenue) * 100 : 0;
        ComparisonGrossMarginPercent = compGrossProfit.HasValue && compRevenue is > 0 ? (compGrossProfit.Value / compRevenue.Value) * 100 : null;

        OperatingExpenseGroups.Clear();
        foreach (var eg in opExpGroups)
        {
            var egvm = new PLExpenseGroupViewModel(eg.GroupName, SelectLineCommand);
            // Expansion comes from the collapsed set, not from the previous group view models, so
            // a collapse survives the rebuild only if ToggleExpenseGroup recorded it.
            egvm.IsExpanded = !_collapsedGroupNames.Contains(eg.GroupName);
            foreach (var item in eg.Items)
                egvm.Items.Add(new PLLineItemViewModel(item, SelectLineCommand));
            OperatingExpenseGroups.Add(egvm);
        }
        TotalOperatingExpenses = totalOpEx;
        ComparisonTotalOperatingExpenses = compOpEx;

        OperatingIncome = operatingIncome;
        ComparisonOperatingIncome = compOperatingIncome;
        OperatingMarginPercent = totalRevenue > 0 ? (operatingIncome / totalRevenue) * 100 : 0;
        ComparisonOperatingMarginPercent = compOperatingIncome.HasValue && compRevenue is > 0 ? (compOperatingIncome.Value / compRevenue.Value) * 100 : null;

        OtherLines.Clear();
        foreach (var ol in otherLines)
            OtherLines.Add(new PLLineItemViewModel(ol, SelectLineCommand));
        TotalOther = totalOther;
        ComparisonTotalOther = compOther;
        HasOtherItems = otherLines.Any();

        NetIncome = netIncome;
        ComparisonNetIncome = compNetIncome;
        NetMarginPercent = totalRevenue > 0 ? (netIncome / totalRevenue) * 100 : 0;
        ComparisonNetMarginPercent = compNetIncome.HasValue && compRevenue is > 0 ? (compNetIncome.Value / compRevenue.Value) * 100 : null;

        RevenueChangePercent = GetChangePercent(totalRevenue, compRevenue);
        GrossProfitChangePercent = GetChangePercent(grossProfit, compGrossProfit);
        OperatingIncomeChangePercent = GetChangePercent(operatingIncome, compOperatingIncome);
        NetIncomeChangePercent = GetChangePercent(netIncome, compNetIncome);

        // Formatted with the current culture's month names; only the end date carries the year.
        PeriodLabel = $"{StartDate:MMMM d} - {EndDate:MMMM d, yyyy}";
    }

    /// <summary>
    /// Converts the DateOnly bounds to midnight DateTime values for the base fetch, then passes the
    /// rows through ExpandSplitsForReporting, and later steps classify the rows it returns.
    /// </summary>
    private async Task<IReadOnlyList<TransactionListItemDto>> GetTransactionsForPeriod(DateOnly start, DateOnly end)
    {
        var raw = await GetTransactionsForPeriodAsync(start.ToDateTime(TimeOnly.MinValue), end.ToDateTime(TimeOnly.MinValue));
        return ReportViewModelBase.ExpandSplitsForReporting(raw);
    }

    /// <summary>
    /// Pairs a classification with its source transaction so sections can group on the
    /// classification and still sum or list the transaction.
    /// </summary>
    private record ClassifiedTransaction(PLClassification Classification, TransactionListItemDto Transaction);

    /// <summary>
    /// Classification uses category name, amount and category type; the resulting list keeps the
    /// input order.
    /// </summary>
    private List<ClassifiedTransaction> ClassifyTransactions(IReadOnlyList<TransactionListItemDto> transactions)
    {
        // Transfers are dropped before classifying; Transfer and Uncategorized sections are dropped
        // after, so neither reaches any section total.
        return transactions
            .Where(t => !_classificationService.IsTransfer(t.CategoryName, t.IsTransfer, t.CategoryType))
            .Select(t => new ClassifiedTransaction(
                _classificationService.Classify(t.CategoryName, t.Amount, t.CategoryType), t))
            .Where(ct => ct.Classification.Section != ServicePLSectionType.Transfer && ct.Classification.Section != ServicePLSectionType.Uncategorized)
            .ToList();
    }

    /// <summary>
    /// Detail rows for the line detail view use the same negation as their line, so their amounts
    /// add up to the line's current amount; a null category shows as Uncategorized and AccountName
    /// is left empty.
    /// </summary>
    private static PLTransactionDetail ToTransactionDetail(TransactionListItemDto t, bool negateAmount = false) => new()
    {
        TransactionId = t.Id,
        Date = t.Date.ToDateTime(TimeOnly.MinValue),
        Payee = t.PayeeDisplayName,
        Category = t.CategoryName ?? "Uncategorized",
        Amount = negateAmount ? -t.Amount : t.Amount,
        AccountName = ""
    };

    /// <summary>
    /// Turns one classification section into lines keyed by DisplayName, summing current and
    /// comparison amounts separately. Names are the union of both periods sorted
    /// case-insensitively, so a category seen only in the comparison still gets a line, with a
    /// current amount of 0.
    /// </summary>
    private List<PLLineItem> BuildSectionLines(
        List<ClassifiedTransaction> current,
        List<ClassifiedTransaction> comparison,
        ServicePLSectionType section,
        PLSectionType uiSection,
        bool negateAmount)
    {
        var lines = new List<PLLineItem>();
        // Covers the whole comparison list, so a name absent from the comparison in this section
        // gets 0 rather than null when other sections have comparison rows.
        var hasComparison = comparison.Count > 0;

        // GroupBy uses the default case-sensitive string equality, so names differing only in case
        // form separate lines.
        var currentByName = current
            .Where(ct => ct.Classification.Section == section)
            .GroupBy(ct => ct.Classification.DisplayName)
            .ToDictionary(g => g.Key, g => g.ToList());

        var compByName = comparison
            .Where(ct => ct.Classification.Section == section)
            .GroupBy(ct => ct.Classification.DisplayName)
            .ToDictionary(g => g.Key, g => g.ToList());

        var allNames = current.Where(ct => ct.Classification.Section == section).Select(ct => ct.Classification.DisplayName)
            .Union(comparison.Where(ct => ct.Classification.Section == section).Select(ct => ct.Classification.DisplayName))
            .Distinct()
            .OrderBy(n => n, StringComparer.OrdinalIgnoreCase)
            .ToList();

        foreach (var name in allNames)
        {
            var currentTxns = currentByName.GetValueOrDefault(name, []);
            var currentAmount = negateAmount
                ? currentTxns.Sum(ct => -ct.Transaction.Amount)
                : currentTxns.Sum(ct => ct.Transaction.Amount);

            decimal? compAmount = hasComparison
                ? (negateAmount ? compByName.GetValueOrDefault(name, []).Sum(ct => -ct.Transaction.Amount) : compByName.GetValueOrDefault(name, []).Sum(ct => ct.Transaction.Amount))
                : null;

            // Names that net to zero in both periods are dropped; example: +50 and -50 in the
            // current period with no comparison gives currentAmount 0 and compAmount null, so no
            // line.
            if (currentAmount == 0 && (compAmount is null or 0))
                continue;

            // Detail transactions come from the current period only.
            lines.Add(new PLLineItem
            {
                Name = name,
                CurrentAmount = currentAmount,
                ComparisonAmount = compAmount,
                SectionType = uiSection,
                Transactions = currentTxns.Select(ct => ToTransactionDetail(ct.Transaction, negateAmount)).ToList()
            });
        }

        return lines;
    }

    /// <summary>
    /// Fallback group for operating expenses whose classification has no GroupName; a
    /// classification whose GroupName is General lands in the same group.
    /// </summary>
    private const string UngroupedExpenseGroupName = "General";

    /// <summary>
    /// Builds operating expenses as groups of sub-lines: group names from both periods sorted with
    /// the default comparer, and within each group lines per DisplayName sorted case-insensitively.
    /// </summary>
    private List<PLExpenseGroup> BuildOperatingExpenseGroups(
        List<ClassifiedTransaction> current,
        List<ClassifiedTransaction> comparison)
    {
        var groups = new List<PLExpenseGroup>();
        var hasComparison = comparison.Count > 0;

        // Operating expenses without a GroupName are placed in a shared fallback group, so they
        // still count toward totalOpEx and operating income.
        var allGroupNames = current.Where(ct => ct.Classification.Section == ServicePLSectionType.OperatingExpense)
            .Select(ct => ct.Classification.GroupName ?? UngroupedExpenseGroupName)
            .Concat(comparison.Where(ct => ct.Classification.Section == ServicePLSectionType.OperatingExpense).Select(ct => ct.Classification.GroupName ?? UngroupedExpenseGroupName))
            .Distinct()
            .OrderBy(g => g)
            .ToList();

        foreach (var groupName in allGroupNames)
        {
            // Each group rescans both full lists, filtering by section and by resolved group name.
            var currentInGroup = current.Where(ct => ct.Classification.Section == ServicePLSectionType.OperatingExpense && (ct.Classification.GroupName ?? UngroupedExpenseGroupName) == groupName).ToList();
            var compInGroup = comparison.Where(ct => ct.Classification.Section == ServicePLSectionType.OperatingExpense && (ct.Classification.GroupName ?? UngroupedExpenseGroupName) == groupName).ToList();

            var subCategoryNames = currentInGroup.Select(ct => ct.Classification.DisplayName)
                .Union(compInGroup.Select(ct => ct.Classification.DisplayName))
                .Distinct()
                .OrderBy(n => n, StringComparer.OrdinalIgnoreCase)
                .ToList();

            if (!subCategoryNames.Any()) continue;

            var groupItems = new List<PLLineItem>();
            foreach (var subCat in subCategoryNames)
            {
                var currentTxns = currentInGroup.Where(ct => ct.Classification.DisplayName == subCat).ToList();
                var compTxns = compInGroup.Where(ct => ct.Classification.DisplayName == subCat).ToList();

                // Negated as COGS is, so stored negative expense amounts become positive costs
                // that reduce operating income.
                var currentAmount = currentTxns.Sum(ct => -ct.Transaction.Amount);
                decimal? compAmount = hasComparison ? compTxns.Sum(ct => -ct.Transaction.Amount) : null;

                // Same zero rule as BuildSectionLines: both periods must net to zero or to no
                // comparison for the line to be skipped.
                if (currentAmount == 0 && (compAmount is null or 0))
                    continue;

                // IndentLevel 1 marks sub-lines under their group heading; the PDF mapping copies
                // it.
                groupItems.Add(new PLLineItem
                {
                    Name = subCat,
                    CurrentAmount = currentAmount,
                    ComparisonAmount = compAmount,
                    IndentLevel = 1,
                    SectionType = ViewModels.Reports.PLSectionType.OperatingExpenses,
                    Transactions = currentTxns.Select(ct => ToTransactionDetail(ct.Transaction, negateAmount: true)).ToList()
                });
            }

            // Groups whose every line netted to zero are left out, so no group heading appears
            // without items.
            if (groupItems.Count > 0)
            {
                groups.Add(new PLExpenseGroup
                {
                    GroupName = groupName,
                    Items = groupItems
                });
            }
        }

        return groups;
    }

    /// <summary>
    /// Other income lines come first, then other expense lines, each sorted within its own section;
    /// both keep stored signs and share the OtherIncomeExpenses UI section, so totalOther is their
    /// signed sum.
    /// </summary>
    private List<PLLineItem> BuildOtherLines(
        List<ClassifiedTransaction> current,
        List<ClassifiedTransaction> comparison)
    {
        var lines = new List<PLLineItem>();

        var otherIncomeLines = BuildSectionLines(current, comparison, ServicePLSectionType.OtherIncome, ViewModels.Reports.PLSectionType.OtherIncomeExpenses, false);
        lines.AddRange(otherIncomeLines);

        var otherExpenseLines = BuildSectionLines(current, comparison, ServicePLSectionType.OtherExpense, ViewModels.Reports.PLSectionType.OtherIncomeExpenses, false);
        lines.AddRange(otherExpenseLines);

        return lines;
    }

    /// <summary>
    /// Change relative to the size of the comparison value. Example: current 120 against 100 gives
    /// 20; current 50 against -100 gives (50 + 100) / 100 x 100 = 150, positive because the figure
    /// rose, where dividing by -100 would have turned it negative.
    /// </summary>
    private static decimal? GetChangePercent(decimal current, decimal? comparison)
    {
        if (!comparison.HasValue || comparison.Value == 0) return null;
        return ((current - comparison.Value) / Math.Abs(comparison.Value)) * 100;
    }

    /// <summary>
    /// A null or non-clickable line clears the selection instead, which also hides the detail panel
    /// through ShowLineDetail.
    /// </summary>
    [RelayCommand]
    private void SelectLine(PLLineItemViewModel? line)
    {
        if (line is null || !line.IsClickable)
        {
            SelectedLine = null;
            return;
        }
        SelectedLine = line;
    }

    /// <summary>
    /// Clearing SelectedLine hides the detail through HasSelectedLine and ShowLineDetail.
    /// </summary>
    [RelayCommand]
    private void CloseLineDetail() => SelectedLine = null;

    /// <summary>
    /// Sorts each section and each expense group's items in place; the groups themselves keep the
    /// order they were built in.
    /// </summary>
    protected override void ApplyCurrentSort()
    {
        SortPLSection(RevenueLines);
        SortPLSection(CogsLines);
        SortPLSection(OtherLines);
        foreach (var group in OperatingExpenseGroups)
            SortPLSection(group.Items);
    }

    /// <summary>
    /// Makes the same calls as ApplyCurrentSort, so the outcome depends on SortColumn and
    /// SortAscending when it runs.
    /// </summary>
    protected override void RestoreDefaultSort()
    {
        SortPLSection(RevenueLines);
        SortPLSection(CogsLines);
        SortPLSection(OtherLines);
        foreach (var group in OperatingExpenseGroups)
            SortPLSection(group.Items);
    }

    private void SortPLSection(ObservableCollection<PLLineItemViewModel> collection)
    {
        // Supplies a key selector for Name, CurrentAmount and ChangePercent (any other column
        // yields null) and a default ordering by largest absolute current amount, under which -500
        // comes before 300.
        SortCollection(collection, SortColumn, SortAscending,
            (item, col) => col switch
            {
                "Name" => item.Name,
                "CurrentAmount" => item.CurrentAmount,
                "ChangePercent" => item.ChangePercent,
                _ => null
            },
            items => items.OrderByDescending(x => Math.Abs(x.CurrentAmount)));
    }

    /// <summary>
    /// The CSV text is built and saved here; other formats go to the base export.
    /// </summary>
    protected override async Task PerformExportAsync(ExportFormat format)
    {
        // The CSV path returns after saving, so the base export runs only for other formats.
        if (format == ExportFormat.Csv)
        {
            var sb = new System.Text.StringBuilder();
            // Total rows are written in the invariant culture, so a comma decimal mark cannot split
            // an amount, and are cut to the header's two columns when no comparison is shown.
            string Row(FormattableString row)
            {
                var text = FormattableString.Invariant(row);
                // Example without comparison: "TOTAL REVENUE,1234.50,,%" keeps its first two
                // fields, "TOTAL REVENUE,1234.50"; null comparison values format as empty fields
                // and a null change percent leaves only the % sign.
                return ShowComparisonColumn ? text : string.Join(",", text.Split(',').Take(2));
            }

            sb.AppendLine("Profit & Loss Statement");
            sb.AppendLine($"Period: {PeriodLabel}");
            sb.AppendLine();

            // Header width matches the rows: four columns with comparison, two without.
            if (ShowComparisonColumn)
                sb.AppendLine("Category,Current Period,Comparison Period,Change %");
            else
                sb.AppendLine("Category,Amount");

            sb.AppendLine("REVENUE");
            foreach (var line in RevenueLines)
                sb.AppendLine(FormatCsvLine(line));
            sb.AppendLine(Row($"TOTAL REVENUE,{TotalRevenue:F2},{ComparisonTotalRevenue:F2},{RevenueChangePercent:F1}%"));
            sb.AppendLine();

            // COGS and other sections are written only when they produced lines; revenue and
            // operating expenses always get a heading and total.
            if (HasCogsItems)
            {
                sb.AppendLine("COST OF GOODS SOLD");
                foreach (var line in CogsLines)
                    sb.AppendLine(FormatCsvLine(line));
                // No change percent is computed for the COGS, operating expense and other totals,
                // so their last column is left empty.
                sb.AppendLine(Row($"TOTAL COGS,{TotalCogs:F2},{ComparisonTotalCogs:F2},"));
                sb.AppendLine();
            }

            sb.AppendLine(Row($"GROSS PROFIT,{GrossProfit:F2},{ComparisonGrossProfit:F2},{GrossProfitChangePercent:F1}%"));
            sb.AppendLine(Row($"Gross Margin,{GrossMarginPercent:F1}%,{ComparisonGrossMarginPercent:F1}%,"));
            sb.AppendLine();

            sb.AppendLine("OPERATING EXPENSES");
            foreach (var group in OperatingExpenseGroups)
            {
                // Group headings sit in quoted cells with two leading spaces and their items with
                // four, so the indent stays inside the cell; item rows are built inline with the
                // same invariant formatting and comparison switch as FormatCsvLine.
                sb.AppendLine($"\"  {group.GroupName}\"");
                foreach (var item in group.Items)
                    sb.AppendLine(ShowComparisonColumn
                        ? FormattableString.Invariant($"\"    {item.Name}\",{item.CurrentAmount:F2},{item.ComparisonAmount:F2},{item.ChangePercent:F1}%")
                        : FormattableString.Invariant($"\"    {item.Name}\",{item.CurrentAmount:F2}"));
            }
            sb.AppendLine(Row($"TOTAL OPERATING EXPENSES,{TotalOperatingExpenses:F2},{ComparisonTotalOperatingExpenses:F2},"));
            sb.AppendLine();
            sb.AppendLine(Row($"OPERATING INCOME,{OperatingIncome:F2},{ComparisonOperatingIncome:F2},{OperatingIncomeChangePercent:F1}%"));
            sb.AppendLine(Row($"Operating Margin,{OperatingMarginPercent:F1}%,{ComparisonOperatingMarginPercent:F1}%,"));
            sb.AppendLine();

            if (HasOtherItems)
            {
                sb.AppendLine("OTHER INCOME/EXPENSES");
                foreach (var line in OtherLines)
                    sb.AppendLine(FormatCsvLine(line));
                sb.AppendLine(Row($"TOTAL OTHER,{TotalOther:F2},{ComparisonTotalOther:F2},"));
                sb.AppendLine();
            }

            sb.AppendLine(Row($"NET INCOME,{NetIncome:F2},{ComparisonNetIncome:F2},{NetIncomeChangePercent:F1}%"));
            sb.AppendLine(Row($"Net Margin,{NetMarginPercent:F1}%,{ComparisonNetMarginPercent:F1}%,"));

            await SaveCsvAsync(sb.ToString());
            return;
        }

        await base.PerformExportAsync(format);
    }

    /// <summary>
    /// Quotes the name and writes amounts with the invariant culture; with comparison it adds the
    /// comparison amount and the line's own ChangePercent.
    /// </summary>
    private string FormatCsvLine(PLLineItemViewModel line)
    {
        if (ShowComparisonColumn)
        {
            return FormattableString.Invariant($"\"{line.Name}\",{line.CurrentAmount:F2},{line.ComparisonAmount:F2},{line.ChangePercent:F1}%");
        }
        return FormattableString.Invariant($"\"{line.Name}\",{line.CurrentAmount:F2}");
    }

    /// <summary>
    /// Landscape gives room for the extra comparison columns.
    /// </summary>
    protected override PageOrientation GetDefaultPrintOrientation()
    {
        return ShowComparisonColumn ? PageOrientation.Landscape : PageOrientation.Portrait;
    }

    /// <summary>
    /// Copies the displayed lines and section totals into report data and renders them with
    /// ReportCompanyName; comparison values are copied either way, with ShowComparison carrying the
    /// visibility choice. Profit, margin and change figures are not among the values set here.
    /// </summary>
    protected override byte[] GeneratePdfBytes()
    {
        var reportData = new RenlaRa.Desktop.Services.Reporting.ProfitLossReportData
        {
            Title = ReportTitle,
            StartDate = StartDate,
            EndDate = EndDate,
            PeriodLabel = PeriodLabel,
            ShowComparison = ShowComparisonColumn,
            ComparisonPeriodLabel = SelectedComparisonPeriod?.DisplayName,
            RevenueLines = RevenueLines.Select(l => new ReportLineItem
            {
                Name = l.Name,
                CurrentAmount = l.CurrentAmount,
                ComparisonAmount = l.ComparisonAmount,
                IndentLevel = l.IndentLevel
            }).ToList(),
            TotalRevenue = TotalRevenue,
            ComparisonTotalRevenue = ComparisonTotalRevenue,
            CogsLines = CogsLines.Select(l => new ReportLineItem
            {
                Name = l.Name,
                CurrentAmount = l.CurrentAmount,
                ComparisonAmount = l.ComparisonAmount,
                IndentLevel = l.IndentLevel
            }).ToList(),
            TotalCogs = TotalCogs,
            ComparisonTotalCogs = ComparisonTotalCogs,
            OperatingExpenseGroups = OperatingExpenseGroups.Select(g => new ReportExpenseGroup
            {
                GroupName = g.GroupName,
                Items = g.Items.Select(i => new ReportLineItem
                {
                    Name = i.Name,
                    CurrentAmount = i.CurrentAmount,
                    ComparisonAmount = i.ComparisonAmount,
                    IndentLevel = i.IndentLevel
                }).ToList()
            }).ToList(),
            TotalOperatingExpenses = TotalOperatingExpenses,
            ComparisonTotalOperatingExpenses = ComparisonTotalOperatingExpenses,
            OtherLines = OtherLines.Select(l => new ReportLineItem
            {
                Name = l.Name,
                CurrentAmount = l.CurrentAmount,
                ComparisonAmount = l.ComparisonAmount,
                IndentLevel = l.IndentLevel
            }).ToList(),
            TotalOther = TotalOther,
            ComparisonTotalOther = ComparisonTotalOther
        };

        var document = new ProfitLossReportDocument(reportData, ReportCompanyName);
        return document.GeneratePdf();
    }
}
