/*
 * Builds the reports gallery from a fixed catalogue of cards, filters it by the marketplace
 * setting, and keeps the result both as a flat list and grouped by group name. Opening a card maps
 * its Id to a view key and navigates there. The constructor reads the saved display mode, then
 * fills the collections, and Refresh rebuilds them. The display mode sets which of three
 * visibility flags is true, and it is saved when changed through its command. Both services are
 * optional: without settings nothing is filtered or saved, and without navigation, opening a card
 * only updates the selection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Desktop.Services;

namespace RenlaRa.Desktop.ViewModels.Reports;

public partial class ReportGalleryViewModel : ViewModelBase
{
    /// <summary>
    /// When null, opening a report only updates SelectedReport.
    /// </summary>
    private readonly INavigationService? _navigationService;
    /// <summary>
    /// Supplies the saved display mode and the marketplace toggle; when null, the default mode is
    /// kept and every group is shown.
    /// </summary>
    private readonly IDesktopSettingsService? _settingsService;

    /// <summary>
    /// Cards split by GroupName; refilled in place on each initialization, so bound views keep the
    /// same collection instance.
    /// </summary>
    public ObservableCollection<ReportGroupViewModel> ReportGroups { get; } = new();
    /// <summary>
    /// Flat list holding the same card instances that appear in ReportGroups.
    /// </summary>
    public ObservableCollection<ReportCardViewModel> AllReports { get; } = new();

    /// <summary>
    /// The last card opened; it is set before navigation and also when the Id has no matching view.
    /// </summary>
    [ObservableProperty]
    private ReportCardViewModel? _selectedReport;

    /// <summary>
    /// A change raises notifications for the three Show flags, and each flag is true only for its
    /// own mode.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowLargeCards))]
    [NotifyPropertyChangedFor(nameof(ShowCompactCards))]
    [NotifyPropertyChangedFor(nameof(ShowListView))]
    private ReportDisplayMode _reportDisplayMode = ReportDisplayMode.LargeCards;

    public bool ShowLargeCards => ReportDisplayMode == ReportDisplayMode.LargeCards;
    public bool ShowCompactCards => ReportDisplayMode == ReportDisplayMode.CompactCards;
    public bool ShowListView => ReportDisplayMode == ReportDisplayMode.ListView;

    /// <summary>
    /// Services are assigned before InitializeReports runs, because the marketplace filter reads
    /// the settings field.
    /// </summary>
    public ReportGalleryViewModel(INavigationService? navigationService = null, IDesktopSettingsService? settingsService = null)
    {
        _navigationService = navigationService;
        _settingsService = settingsService;

        if (_settingsService != null)
        {
            // Goes through the generated setter, so the Show flags are notified of the loaded
            // mode.
            ReportDisplayMode = _settingsService.ReportDisplayMode;
        }

        InitializeReports();
    }

    /// <summary>
    /// Generated as SetReportDisplayModeCommand; it updates the view first and then saves the
    /// choice when settings are available.
    /// </summary>
    [RelayCommand]
    private void SetReportDisplayMode(ReportDisplayMode mode)
    {
        ReportDisplayMode = mode;

        if (_settingsService != null)
        {
            _settingsService.ReportDisplayMode = mode;
        }
    }

    /// <summary>
    /// Builds a fresh catalogue, drops filtered groups, and refills both collections; this is
    /// called from the constructor and from Refresh.
    /// </summary>
    private void InitializeReports()
    {
        var reports = CreateReportCards();

        // Filter by module toggles - hide groups that don't apply when the user has disabled the relevant module
        if (_settingsService != null)
        {
            if (!_settingsService.FeatureMarketplacesEnabled)
            {
                // Removes every card in the group, so the whole section disappears; the label must
                // match the GroupName used in CreateReportCards.
                reports.RemoveAll(r => r.GroupName == "Marketplace");
            }
        }

        // Cleared and refilled rather than replaced, because both collections are get-only
        // properties.
        AllReports.Clear();
        foreach (var report in reports)
        {
            AllReports.Add(report);
        }

        // GroupBy keeps groups in the order each key first appears and keeps cards in list order:
        // the 27 cards give Spending 4, Income & Cash Flow 3, Tax & Business 8, Debt & Assets 6,
        // Investments 2 and Marketplace 4, or 5 groups and 23 cards with marketplaces disabled.
        var groups = reports
            .GroupBy(r => r.GroupName)
            .Select(g => new ReportGroupViewModel
            {
                GroupName = g.Key,
                Reports = new ObservableCollection<ReportCardViewModel>(g.ToList())
            })
            .ToList();

        ReportGroups.Clear();
        foreach (var group in groups)
        {
            ReportGroups.Add(group);
        }
    }

    /// <summary>
    /// Each call builds new card instances, and every card gets OpenReportCommand. Ids must match
    /// the switch in OpenReport, and GroupName values must match the IsGroup flags on
    /// ReportCardViewModel.
    /// </summary>
    private List<ReportCardViewModel> CreateReportCards()
    {
        return new List<ReportCardViewModel>
        {
            new() { Id = "spending-by-category", Title = "Spending by Category", Description = "Where your money goes", IconGlyph = "ChartPie", GroupName = "Spending", IsAvailable = true, OpenCommand = OpenReportCommand },
            new() { Id = "spending-by-payee", Title = "Spending by Payee", Description = "Who you spend the most with", IconGlyph = "People", GroupName = "Spending", IsAvailable = true, OpenCommand = OpenReportCommand },
            new() { Id = "spending-trends", Title = "Spending Trends", Description = "How spending changes over time", IconGlyph = "ArrowTrending", GroupName = "Spending", IsAvailable = true, OpenCommand = OpenReportCommand },
            new() { Id = "budget-vs-actual", Title = "Budget vs Actual", Description = "Track against your budget", IconGlyph = "TargetArrow", GroupName = "Spending", IsAvailable = true, OpenCommand = OpenReportCommand },
            new() { Id = "income-vs-expense", Title = "Income vs Expenses", Description = "Monthly comparison of earnings/costs", IconGlyph = "ChartMultiple", GroupName = "Income & Cash Flow", IsAvailable = true, OpenCommand = OpenReportCommand },
            new() { Id = "cash-flow", Title = "Cash Flow", Description = "Money in vs out by period", IconGlyph = "Money", GroupName = "Income & Cash Flow", IsAvailable = true, OpenCommand = OpenReportCommand },
            new() { Id = "net-worth", Title = "Net Worth Over Time", Description = "Track your wealth growth", IconGlyph = "ArrowTrendingLines", GroupName = "Income & Cash Flow", IsAvailable = true, OpenCommand = OpenReportCommand },
            new() { Id = "tax-summary", Title = "Tax Summary", Description = "Deductible expenses summary", IconGlyph = "DocumentText", GroupName = "Tax & Business", IsAvailable = true, OpenCommand = OpenReportCommand },
            new() { Id = "schedule-c", Title = "Schedule C", Description = "Business income and expenses", IconGlyph = "Briefcase", GroupName = "Tax & Business", IsAvailable = true, OpenCommand = OpenReportCommand },
            new() { Id = "profit-loss", Title = "Profit & Loss", Description = "Standard income statement", IconGlyph = "DocumentText", GroupName = "Tax & Business", IsAvailable = true, OpenCommand = OpenReportCommand },
            new() { Id = "profit-loss-comparison", Title = "P&L Comparison", Description = "Compare P&L across periods", IconGlyph = "DataBarVertical", GroupName = "Tax & Business", IsAvailable = true, OpenCommand = OpenReportCommand },
            new() { Id = "balance-sheet", Title = "Balance Sheet", Description = "Assets, liabilities, and equity snapshot", IconGlyph = "Scale", GroupName = "Tax & Business", IsAvailable = true, OpenCommand = OpenReportCommand },
            new() { Id = "1099-summary", Title = "1099 Summary", Description = "Vendor payments requiring 1099", IconGlyph = "People", GroupName = "Tax & Business", IsAvailable = true, OpenCommand = OpenReportCommand },
            new() { Id = "ar-aging", Title = "A/R Aging", Description = "Outstanding customer invoices", IconGlyph = "Clock", GroupName = "Tax & Business", IsAvailable = true, OpenCommand = OpenReportCommand },
            new() { Id = "invoice-payments", Title = "Invoice Payments", Description = "Payments received by period", IconGlyph = "Payment", GroupName = "Tax & Business", IsAvailable = true, OpenCommand = OpenReportCommand },
            new() { Id = "loan-summary", Title = "Loan Summary", Description = "Overview of all loans and debt", IconGlyph = "Money", GroupName = "Debt & Assets", IsAvailable = true, OpenCommand = OpenReportCommand },
            new() { Id = "mortgage-detail", Title = "Mortgage Detail", Description = "Detailed mortgage report with payment history", IconGlyph = "BuildingHome", GroupName = "Debt & Assets", IsAvailable = true, OpenCommand = OpenReportCommand },
            new() { Id = "loan-detail", Title = "Loan Detail", Description = "Detailed loan report for auto, student, personal, and HELOC", IconGlyph = "Money", GroupName = "Debt & Assets", IsAvailable = true, OpenCommand = OpenReportCommand },
            new() { Id = "loan-payoff", Title = "Loan Payoff Projection", Description = "Extra payment impact analysis", IconGlyph = "ArrowTrendingLines", GroupName = "Debt & Assets", IsAvailable = true, OpenCommand = OpenReportCommand },
            new() { Id = "credit-summary", Title = "Credit Card Summary", Description = "Credit utilization and payments", IconGlyph = "CreditCardToolbox", GroupName = "Debt & Assets", IsAvailable = true, OpenCommand = OpenReportCommand },
            new() { Id = "asset-summary", Title = "Property & Asset Summary", Description = "Asset values and net equity", IconGlyph = "BuildingHome", GroupName = "Debt & Assets", IsAvailable = true, OpenCommand = OpenReportCommand },
            new() { Id = "investment-portfolio", Title = "Investment Portfolio", Description = "Holdings, values, and gain/loss", IconGlyph = "ChartMultiple", GroupName = "Investments", IsAvailable = true, OpenCommand = OpenReportCommand },
            new() { Id = "asset-allocation", Title = "Asset Allocation", Description = "Portfolio allocation by security type", IconGlyph = "DataPie", GroupName = "Investments", IsAvailable = true, OpenCommand = OpenReportCommand },
            new() { Id = "marketplace-profitability", Title = "Channel Profitability", Description = "Per-channel P&L with fee waterfall", IconGlyph = "Money", GroupName = "Marketplace", IsAvailable = true, OpenCommand = OpenReportCommand },
            new() { Id = "marketplace-fee-trends", Title = "Fee Trends", Description = "Monthly fee breakdown over time", IconGlyph = "ArrowTrending", GroupName = "Marketplace", IsAvailable = true, OpenCommand = OpenReportCommand },
            new() { Id = "marketplace-monthly-comparison", Title = "Monthly Comparison", Description = "Month-over-month performance", IconGlyph = "DataBarVertical", GroupName = "Marketplace", IsAvailable = true, OpenCommand = OpenReportCommand },
            new() { Id = "marketplace-product-profit", Title = "Product Profitability", Description = "Per-SKU profit after all fees", IconGlyph = "ChartMultiple", GroupName = "Marketplace", IsAvailable = true, OpenCommand = OpenReportCommand },
        };
    }

    /// <summary>
    /// Generated as OpenReportCommand, the command each card is given.
    /// </summary>
    [RelayCommand]
    private void OpenReport(ReportCardViewModel report)
    {
        // Null and unavailable cards do nothing, not even a selection change.
        if (report == null || !report.IsAvailable)
        {
            return;
        }

        SelectedReport = report;

        // Maps a card Id to a navigation view key; an Id not listed here gives null, so nothing
        // navigates.
        var viewId = report.Id switch
        {
            "spending-by-category" => "SpendingByCategoryReport",
            "spending-by-payee" => "SpendingByPayeeReport",
            "spending-trends" => "SpendingTrendsReport",
            "income-vs-expense" => "IncomeVsExpenseReport",
            "cash-flow" => "CashFlowReport",
            "net-worth" => "NetWorthReport",
            "tax-summary" => "TaxSummaryReport",
            "schedule-c" => "ScheduleCReport",
            "profit-loss" => "ProfitLossReport",
            "profit-loss-comparison" => "ProfitLossComparisonReport",
            "balance-sheet" => "BalanceSheetReport",
            "1099-summary" => "Report1099Summary",
            "ar-aging" => "ARAgingReport",
            "invoice-payments" => "InvoicePaymentsReport",
            "budget-vs-actual" => "BudgetVsActualReport",
            "loan-summary" => "LoanSummaryReport",
            "mortgage-detail" => "MortgageDetailReport",
            "loan-detail" => "LoanDetailReport",
            "loan-payoff" => "LoanPayoffProjectionReport",
            "credit-summary" => "CreditCardSummaryReport",
            "asset-summary" => "AssetSummaryReport",
            "investment-portfolio" => "InvestmentPortfolioReport",
            "asset-allocation" => "AssetAllocationReport",
            "marketplace-profitability" => "MarketplaceProfitability",
            "marketplace-fee-trends" => "MarketplaceFeeTrends",
            "marketplace-monthly-comparison" => "MarketplaceMonthlyComparison",
            "marketplace-product-profit" => "MarketplaceProductProfit",
            _ => null,
        };

        if (viewId != null)
        {
            // Only the two detail reports get a LoanDetailMode argument, and the other reports
            // pass null. The first arm is cast to object so that all arms share one result type.
            var parameter = report.Id switch
            {
                "mortgage-detail" => (object)LoanDetailMode.Mortgage,
                "loan-detail" => LoanDetailMode.OtherLoan,
                _ => null,
            };
            // With no navigation service, the call is skipped.
            _navigationService?.NavigateTo(viewId, parameter);
        }
    }

    /// <summary>
    /// Reads the marketplace setting again and rebuilds both collections from a new catalogue, so
    /// SelectedReport may refer to a card that is no longer listed.
    /// </summary>
    [RelayCommand]
    private void Refresh()
    {
        InitializeReports();
    }
}
