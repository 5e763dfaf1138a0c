/*
 * Builds the Profit and Loss report view model. RunReport resolves the period parameters, fetches
 * an income statement from IncomeStatementService and passes it to LoadData. LoadData sorts each
 * section into income groups, pre-OpEx expense groups, operating-expense sub-groups or flat
 * "Other" lines, then sets the operating and net totals and change percentages. Choosing a line
 * through SelectedLine opens the drill-down panel and starts a transaction search, while clearing
 * it or running CloseLineDetail closes the panel and resets the shared transaction paging state.
 * The order of sections in the data matters: expense headers after Operating Expenses are routed
 * differently from those before it.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Financials;
using RenlaRa.Desktop.Services;

namespace RenlaRa.Desktop.ViewModels.Reports;

/// <summary>
/// Income Statement (Profit & Loss) report.
/// </summary>
public partial class ProfitLossReportViewModel : ReportViewModelBase
{
    private readonly IncomeStatementService _incomeStatementService;

    /// <summary>
    /// ReportName set here also labels the breadcrumb and the error log entry in RunReport.
    /// </summary>
    public ProfitLossReportViewModel(
        ReportService reportService,
        IncomeStatementService incomeStatementService,
        IReportExportService exportService,
        AppSettingsService appSettings,
        ILogger<ProfitLossReportViewModel> logger)
        : base(reportService, exportService, appSettings, logger)
    {
        _incomeStatementService = incomeStatementService;
        ReportName = "Profit and Loss";
        ReportTitle = "Profit and Loss Statement";
        ReportId = ReportIds.ProfitLoss;
        Filters.ReportType = ReportFilterPanelType.ProfitLoss;
    }

    /// <summary>
    /// Starts true, so the Operating Expenses block is shown open, unlike the income and pre-OpEx
    /// expense groups that LoadData creates with IsExpanded false.
    /// </summary>
    private bool _isOpExExpanded = true;
    /// <summary>
    /// Whether the Operating Expenses category is expanded to show
    /// its sub-categories. Default: expanded.
    /// </summary>
    public bool IsOpExExpanded
    {
        get => _isOpExExpanded;
        set => SetProperty(ref _isOpExExpanded, value);
    }

    /// <summary>
    /// Operating expense sub-categories.
    /// </summary>
    public ObservableCollection<PLExpenseGroupViewModel> OperatingExpenseGroups { get; } = [];

    /// <summary>
    /// Taken from the Operating Expenses section's Subtotal, or 0 when the statement has no section
    /// of that name.
    /// </summary>
    [ObservableProperty]
    public partial decimal TotalOperatingExpenses { get; set; }

    [ObservableProperty]
    public partial decimal OperatingMarginPercent { get; set; }

    [ObservableProperty]
    public partial decimal OperatingIncome { get; set; }

    /// <summary>
    /// Null when prior-period operating income is zero, which avoids dividing by zero; otherwise it
    /// is the change relative to the absolute prior value, rounded to two places.
    /// </summary>
    [ObservableProperty]
    public partial decimal? OperatingIncomeChangePercent { get; set; }

    /// <summary>
    /// True when LoadData placed at least one line in OtherLines.
    /// </summary>
    [ObservableProperty]
    public partial bool HasOtherItems { get; set; }

    [ObservableProperty]
    public partial bool IsOtherExpanded { get; set; } = false;

    /// <summary>
    /// Holds the accounts of expense headers that come after Operating Expenses and of every
    /// section that is not an INCOME or EXPENSE header, in the order the data lists them.
    /// </summary>
    public ObservableCollection<PLLineItemViewModel> OtherLines { get; } = [];

    /// <summary>
    /// Only the Other Expense section's subtotal, not a sum of OtherLines, so the two can differ
    /// when flat or differently named sections add lines.
    /// </summary>
    [ObservableProperty]
    public partial decimal TotalOther { get; set; }

    [ObservableProperty]
    public partial decimal NetMarginPercent { get; set; }

    [ObservableProperty]
    public partial decimal NetIncome { get; set; }

    /// <summary>
    /// Same rule as the operating figure: null on a zero prior net income, otherwise rounded to two
    /// decimals.
    /// </summary>
    [ObservableProperty]
    public partial decimal? NetIncomeChangePercent { get; set; }

    // ── Line item drill-down ────────────────────────────────────────────

    /// <summary>
    /// Whether the drill-down panel is open.
    /// </summary>
    [ObservableProperty]
    public partial bool ShowLineDetail { get; private set; } = false;

    /// <summary>
    /// Resets the same state as clearing SelectedLine. When SelectedLine was not already null,
    /// setting it to null also runs OnSelectedLineChanged, which repeats these resets, so either
    /// path leaves the panel closed with no transactions and the page index at 1.
    /// </summary>
    [RelayCommand]
    private void CloseLineDetail()
    {
        ShowLineDetail = false;
        SelectedLine = null;
        Transactions.Clear();
        TransactionsPageIndex = 1;
        HasMoreTransactions = false;
        TransactionsHeaderText = string.Empty;
    }

    [ObservableProperty]
    public partial PLLineItemViewModel? SelectedLine { get; set; }

    /// <summary>
    /// Runs after SelectedLine changes. A non-null line opens the panel and restarts the search,
    /// and the search task is discarded, so it is neither awaited nor checked for errors here.
    /// </summary>
    partial void OnSelectedLineChanged(PLLineItemViewModel? value)
    {
        if (value != null)
        {
            ShowLineDetail = true;
            // Reset before the search starts, so a newly chosen line never continues paging from
            // the previous line's position.
            TransactionsPageIndex = 1;
            _ = SearchTransactionsAsync();
        }
        else
        {
            ShowLineDetail = false;
            Transactions.Clear();
            TransactionsPageIndex = 1;
            HasMoreTransactions = false;
            TransactionsHeaderText = string.Empty;
        }
    }

    /// <inheritdoc/>
    [RelayCommand]
    public override async Task RunReport()
    {
        // A failure in the parameter lookup, the breadcrumb save, the service call or LoadData is
        // logged and not rethrown, so the command completes normally.
        IncomeStatementDto data;
        try
        {
            var headerParams = await GetPeriodParametersAsync(CancellationToken.None);

            // If drill-down is open and the user edits filters, show a breadcrumb save prompt.
            // Skip if we just saved the P&L state (Back to Parent should restore, not re-save).
            if (HasSelectedLine
                && _parentState != null
                && _parentState.ReportType != ReportContext.ReportType.ProfitLoss
                && !_suppressNextBreadcrumbSave)
            {
                // The callback passed with the breadcrumb sets ShowLineDetail back to true.
                await AddDetailBreadcrumb($"{ReportName} · {DateRangeDisplay}", () => ShowLineDetail = true);
            }
            // The suppression flag covers one run only and is cleared whether or not a breadcrumb
            // was added.
            _suppressNextBreadcrumbSave = false;

            data = await _incomeStatementService.GetIncomeStatementAsync(headerParams, CancellationToken.None);
            await LoadData(data);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to run {ReportName}", ReportName);
        }
    }

    private async Task LoadData(IncomeStatementDto data)
    {
        MissingAccountSetupWarning = data.MissingAccountSettingsWarning;

        // Clears Transactions between explicit changing and changed notifications for the property
        // itself, on top of the collection's own events.
        OnPropertyChanging(nameof(Transactions));
        Transactions.Clear();
        OnPropertyChanged(nameof(Transactions));

        // ToDictionary throws if two sections share a name ignoring case, and RunReport's catch
        // then logs the failure and nothing below runs.
        var sectionMap = data.Sections.ToDictionary(
            s => s.SectionName,
            StringComparer.OrdinalIgnoreCase);

        // Returns 0m for an absent section name, so missing sections give zero totals instead of
        // throwing.
        decimal Subtotal(string name)
            => sectionMap.TryGetValue(name, out var s) ? s.Subtotal : 0m;

        // All four collections are rebuilt from scratch on each load, so repeated runs do not
        // accumulate rows.
        IncomeGroups.Clear();
        ExpenseGroups.Clear();
        OperatingExpenseGroups.Clear();
        OtherLines.Clear();

        // Tracks whether we have passed the Operating Expenses section yet.
        // Any EXPENSE-typed SectionHeader that appears AFTER the OpEx section is
        // treated as "Other" (e.g., "Other Expense", "Interest Expense", "Tax Expense")
        // and routed to OtherLines instead of ExpenseGroups.
        bool afterOpEx = false;

        // Routing per section: an INCOME header goes to IncomeGroups, and an EXPENSE header named
        // Operating Expenses goes to OperatingExpenseGroups. Any other EXPENSE header goes to
        // OtherLines once OpEx has been seen, and to ExpenseGroups before that. Non-header
        // sections and headers of other types become flat lines.
        foreach (var sec in data.Sections)
        {
            if (sec.IsSectionHeader)
            {
                // Income section headers are always revenue groups
                if (string.Equals(sec.SectionType, "INCOME", StringComparison.OrdinalIgnoreCase))
                {
                    // The name is uppercased once and reused for each item's CategoryName and the
                    // total row label.
                    var incGroup = new PLExpenseGroupViewModel
                    {
                        GroupName = sec.SectionName.ToUpperInvariant(),
                        IsExpanded = false
                    };
                    foreach (var acc in sec.Accounts)
                    {
                        incGroup.Items.Add(new PLLineItemViewModel
                        {
                            ItemLabel = acc.AccountName,
                            ItemValue = acc.CurrentAmount,
                            PercentOfRevenue = acc.PercentOfRevenue,
                            ItemType = PLItemType.Revenue,
                            SortOrder = acc.SortOrder,
                            CategoryName = incGroup.GroupName,
                            AccountId = acc.AccountId,
                            CurrentAmount = acc.CurrentAmount,
                            PriorPeriodAmount = acc.PriorPeriodAmount,
                            ChangeAmount = acc.ChangeAmount,
                            ChangePercent = acc.ChangePercent
                        });
                    }
                    // A zero subtotal adds no total row, so a section whose accounts net to 0
                    // shows only its account lines. The total row's SortOrder of 9998 places it
                    // after accounts with lower sort keys.
                    if (sec.Subtotal != 0m)
                    {
                        incGroup.Items.Add(new PLLineItemViewModel
                        {
                            IsTotalRow = true,
                            ItemLabel = $"Total {incGroup.GroupName}",
                            ItemValue = sec.Subtotal,
                            SortOrder = 9998,
                            CategoryName = incGroup.GroupName,
                            ItemType = PLItemType.Revenue,
                            PriorPeriodAmount = sec.PriorPeriodSubtotal,
                            ChangeAmount = sec.ChangeAmount,
                            ChangePercent = sec.ChangePercent
                        });
                    }
                    IncomeGroups.Add(incGroup);
                    continue;
                }

                if (string.Equals(sec.SectionType, "EXPENSE", StringComparison.OrdinalIgnoreCase))
                {
                    // Operating expenses always go into the expandable group,
                    // regardless of where they appear in the SortOrder sequence.
                    var isOpEx = string.Equals(
                        sec.SectionName, StandardSectionNames.OperatingExpenses,
                        StringComparison.OrdinalIgnoreCase);

                    if (isOpEx)
                    {
                        foreach (var acc in sec.Accounts)
                        {
                            // Sub-groups are keyed by each account's own SectionName, matched
                            // ignoring case, and the first spelling seen becomes the group name;
                            // accounts under "Rent" and "rent" share one "Rent" group.
                            var subGroupName = acc.SectionName;
                            var subGroup = OperatingExpenseGroups
                                .FirstOrDefault(g => string.Equals(
                                    g.GroupName, subGroupName, StringComparison.OrdinalIgnoreCase));
                            // Sub-groups get no total row; the section-wide figure is exposed as
                            // TotalOperatingExpenses instead.
                            if (subGroup == null)
                            {
                                subGroup = new PLExpenseGroupViewModel { GroupName = subGroupName };
                                OperatingExpenseGroups.Add(subGroup);
                            }
                            subGroup.Items.Add(new PLLineItemViewModel
                            {
                                ItemLabel = acc.AccountName,
                                ItemValue = acc.CurrentAmount,
                                PercentOfRevenue = acc.PercentOfRevenue,
                                ItemType = PLItemType.OperatingExpense,
                                SortOrder = acc.SortOrder,
                                CategoryName = subGroupName,
                                AccountId = acc.AccountId,
                                CurrentAmount = acc.CurrentAmount,
                                PriorPeriodAmount = acc.PriorPeriodAmount,
                                ChangeAmount = acc.ChangeAmount,
                                ChangePercent = acc.ChangePercent
                            });
                        }
                        // Set only after OpEx is processed, so an EXPENSE header that comes before
                        // it, even one named Other Expense, still lands in ExpenseGroups.
                        afterOpEx = true;
                        continue;
                    }

                    // After OpEx, any EXPENSE-typed SectionHeader is an "Other" line
                    if (afterOpEx)
                    {
                        // These lines keep their section name as CategoryName, whereas the flat
                        // lines at the end of the loop are all labelled "Other".
                        foreach (var acc in sec.Accounts)
                        {
                            OtherLines.Add(new PLLineItemViewModel
                            {
                                ItemLabel = acc.AccountName,
                                ItemValue = acc.CurrentAmount,
                                PercentOfRevenue = acc.PercentOfRevenue,
                                ItemType = PLItemType.Other,
                                SortOrder = acc.SortOrder,
                                CategoryName = sec.SectionName,
                                AccountId = acc.AccountId,
                                CurrentAmount = acc.CurrentAmount,
                                PriorPeriodAmount = acc.PriorPeriodAmount,
                                ChangeAmount = acc.ChangeAmount,
                                ChangePercent = acc.ChangePercent
                            });
                        }
                        continue;
                    }

                    // Before OpEx: non-standard expense section headers go into
                    // the primary expense groups (e.g., "Overhead Expenses")
                    var expGroup = new PLExpenseGroupViewModel
                    {
                        GroupName = sec.SectionName.ToUpperInvariant(),
                        IsExpanded = false
                    };
                    // Pre-OpEx expense groups tag their items as OperatingExpense, the same type
                    // as the OpEx sub-group items.
                    foreach (var acc in sec.Accounts)
                    {
                        expGroup.Items.Add(new PLLineItemViewModel
                        {
                            ItemLabel = acc.AccountName,
                            ItemValue = acc.CurrentAmount,
                            PercentOfRevenue = acc.PercentOfRevenue,
                            ItemType = PLItemType.OperatingExpense,
                            SortOrder = acc.SortOrder,
                            CategoryName = expGroup.GroupName,
                            AccountId = acc.AccountId,
                            CurrentAmount = acc.CurrentAmount,
                            PriorPeriodAmount = acc.PriorPeriodAmount,
                            ChangeAmount = acc.ChangeAmount,
                            ChangePercent = acc.ChangePercent
                        });
                    }
                    // Follows the same zero-subtotal rule and 9998 sort key as the income total
                    // row.
                    if (sec.Subtotal != 0m)
                    {
                        expGroup.Items.Add(new PLLineItemViewModel
                        {
                            IsTotalRow = true,
                            ItemLabel = $"Total {expGroup.GroupName}",
                            ItemValue = sec.Subtotal,
                            SortOrder = 9998,
                            CategoryName = expGroup.GroupName,
                            ItemType = PLItemType.OperatingExpense,
                            PriorPeriodAmount = sec.PriorPeriodSubtotal,
                            ChangeAmount = sec.ChangeAmount,
                            ChangePercent = sec.ChangePercent
                        });
                    }
                    ExpenseGroups.Add(expGroup);
                    continue;
                }
            }

            // Asset/Liability/Equity sections: flat lines
            foreach (var acc in sec.Accounts)
                OtherLines.Add(MakeItem(acc.AccountName, acc.CurrentAmount,
                    PLItemType.Other, acc.SortOrder, "Other", acc.AccountId,
                    acc.CurrentAmount, acc.PriorPeriodAmount, acc.ChangeAmount, acc.ChangePercent));
        }

        // Totals are read from section subtotals after the loop rather than summed from the built
        // rows.
        TotalOperatingExpenses = Subtotal(StandardSectionNames.OperatingExpenses);
        OperatingIncome = data.OperatingIncome;
        var priorOperatingIncome = data.PriorPeriodOperatingIncome;
        // Example: a prior value of -200 and a current value of 100 give (100 - (-200)) / 200 *
        // 100 = 150.00. Dividing by the absolute prior value keeps an improvement from a loss
        // positive.
        OperatingIncomeChangePercent = priorOperatingIncome != 0
            ? Math.Round((data.OperatingIncome - priorOperatingIncome) / Math.Abs(priorOperatingIncome) * 100, 2)
            : null;
        HasOtherItems = OtherLines.Count > 0;
        // Uses only the Other Expense section's subtotal.
        TotalOther = Subtotal(StandardSectionNames.OtherExpense);

        NetMarginPercent = data.NetMarginPercent;
        var priorNetIncome = data.PriorPeriodNetIncome;
        // Example: a prior net income of 400 and a current one of 300 give (300 - 400) / 400 * 100
        // = -25.00.
        NetIncomeChangePercent = priorNetIncome != 0
            ? Math.Round((data.NetIncome - priorNetIncome) / Math.Abs(priorNetIncome) * 100, 2)
            : null;
        NetIncome = data.NetIncome;

        NotifyAllComputedProperties();
    }
}
