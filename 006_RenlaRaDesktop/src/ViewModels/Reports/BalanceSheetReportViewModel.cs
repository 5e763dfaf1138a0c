/*
 * Builds a balance sheet for one chosen date. It asks the mediator for account balances as of that
 * date, puts each account into one of four asset or liability sections by its type string, and
 * totals them. Equity is then derived as assets minus liabilities and split into retained earnings
 * and year-to-date net income, which is taken from transactions through base-class helpers.
 * Sorting, CSV export and PDF generation all read the collections and totals that
 * LoadReportDataAsync leaves behind, so they depend on a load having run first.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using MediatR;
using System.Collections.ObjectModel;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.Services.Reporting;
using RenlaRa.Desktop.Services.Reporting.Documents;
using System.IO;
using System.Linq;
using RenlaRa.Application.Accounts.Queries.GetAccountBalancesAsOfDate;
using RenlaRa.Application.Transactions.DTOs;
using RenlaRa.Application.Export.Models;

namespace RenlaRa.Desktop.ViewModels.Reports;

public partial class BalanceSheetReportViewModel : ReportViewModelBase
{
    /// <summary>
    /// Defaults to today; its generated change hook below starts a reload whenever the user picks
    /// another date.
    /// </summary>
    [ObservableProperty]
    private DateTime _asOfDate = DateTime.Today;

    [ObservableProperty]
    private decimal _totalCurrentAssets;

    [ObservableProperty]
    private decimal _totalFixedAssets;

    [ObservableProperty]
    private decimal _totalAssets;

    [ObservableProperty]
    private decimal _totalCurrentLiabilities;

    [ObservableProperty]
    private decimal _totalLongTermLiabilities;

    [ObservableProperty]
    private decimal _totalLiabilities;

    [ObservableProperty]
    private decimal _totalEquity;

    [ObservableProperty]
    private bool _isBalanced;

    public ObservableCollection<BalanceSheetLineItem> CurrentAssets { get; } = new();
    public ObservableCollection<BalanceSheetLineItem> FixedAssets { get; } = new();
    public ObservableCollection<BalanceSheetLineItem> CurrentLiabilities { get; } = new();
    public ObservableCollection<BalanceSheetLineItem> LongTermLiabilities { get; } = new();
    public ObservableCollection<BalanceSheetLineItem> EquityItems { get; } = new();

    /// <summary>
    /// This report is driven by a single as-of date, so the base class's range, business-type and
    /// tag filters are hidden.
    /// </summary>
    public override bool ShowDateRangeFilter => false;
    public override bool ShowBusinessTypeFilter => false;
    public override bool ShowTagFilter => false;

    public BalanceSheetReportViewModel(
        IMediator mediator,
        INavigationService? navigationService = null,
        IDesktopSettingsService? settingsService = null,
        ICacheInvalidationService? cacheInvalidationService = null)
        : base(mediator, navigationService, settingsService, cacheInvalidationService)
    {
        ReportTitle = "Balance Sheet";
    }

    partial void OnAsOfDateChanged(DateTime value)
    {
        // Generated partial change hooks return void, so the refresh task is started here without
        // being awaited.
        RefreshDataAsync();
    }

    protected override async Task LoadReportDataAsync()
    {
        // All five sections are emptied first, so a reload for a new date never appends to the
        // previous date's rows; equity is rebuilt further down.
        CurrentAssets.Clear();
        FixedAssets.Clear();
        CurrentLiabilities.Clear();
        LongTermLiabilities.Clear();
        EquityItems.Clear();

        // Get account balances as of the selected date
        var asOfDateOnly = DateOnly.FromDateTime(AsOfDate);
        // Only the date part of AsOfDate is sent; any time of day is dropped.
        var balancesQuery = new GetAccountBalancesAsOfDateQuery(asOfDateOnly);
        var balances = await Mediator.Send(balancesQuery);

        // Group by account type for balance sheet
        foreach (var bal in balances.Values)
        {
            var lineItem = new BalanceSheetLineItem
            {
                AccountId = bal.AccountId,
                Name = bal.Name,
                AccountType = bal.AccountType,
                Amount = bal.BalanceAsOfDate
            };

            // Account types not listed here fall through every case, so those accounts appear in
            // no section and count toward neither the totals nor HasData.
            switch (bal.AccountType)
            {
                case "Checking":
                case "Savings":
                case "Cash":
                case "MoneyMarket":
                case "AccountsReceivable":
                    CurrentAssets.Add(lineItem);
                    break;
                case "RothIRA":
                case "Plan529":
                case "Vehicle":
                case "Account401k":
                case "Account403b":
                case "Brokerage":
                case "TraditionalIRA":
                case "HSA":
                case "RSU":
                case "CryptoWallet":
                case "RealEstate":
                case "OtherAsset":
                    FixedAssets.Add(lineItem);
                    break;
                case "CreditCard":
                case "AccountsPayable":
                case "OtherLiability":
                    // Liabilities are stored as magnitudes so they display and total as positive
                    // numbers; a credit card balance of -450.00 becomes 450.00, and a +20.00
                    // balance also becomes 20.00.
                    lineItem.Amount = Math.Abs(lineItem.Amount);
                    CurrentLiabilities.Add(lineItem);
                    break;
                case "Mortgage":
                case "AutoLoan":
                case "StudentLoan":
                case "PersonalLoan":
                case "LineOfCredit":
                case "HELOC":
                    lineItem.Amount = Math.Abs(lineItem.Amount);
                    LongTermLiabilities.Add(lineItem);
                    break;
            }
        }

        // Set default sort order for each group before calculating totals
        SortByDefaultOrder(CurrentAssets);
        SortByDefaultOrder(FixedAssets);
        SortByDefaultOrder(CurrentLiabilities);
        SortByDefaultOrder(LongTermLiabilities);

        // Calculate totals
        TotalCurrentAssets = CurrentAssets.Sum(a => a.Amount);
        TotalFixedAssets = FixedAssets.Sum(a => a.Amount);
        TotalAssets = TotalCurrentAssets + TotalFixedAssets;

        TotalCurrentLiabilities = CurrentLiabilities.Sum(l => l.Amount);
        TotalLongTermLiabilities = LongTermLiabilities.Sum(l => l.Amount);
        TotalLiabilities = TotalCurrentLiabilities + TotalLongTermLiabilities;

        // Equity is derived, not read from equity accounts: assets of 10,000 and liabilities of
        // 4,000 give equity of 6,000.
        TotalEquity = TotalAssets - TotalLiabilities;

        // Add equity items
        // Retained earnings = total equity - net income from start of year to as-of date
        var startOfYear = new DateTime(AsOfDate.Year, 1, 1);
        // The net income period runs from January 1 of the as-of year through AsOfDate itself.
        var incomeExpenseTransactions = await GetTransactionsForPeriodAsync(startOfYear, AsOfDate);
        var expandedIncome = ExpandSplitsForReporting(incomeExpenseTransactions);
        // Rows from the base split expansion are filtered to income or expense, and their amounts
        // are summed with the signs they carry.
        var netIncome = expandedIncome
            .Where(t => IsIncomeTransaction(t) || IsExpenseTransaction(t))
            .Sum(t => t.Amount);

        // Retained earnings is the remainder, so the two equity rows always add up to TotalEquity;
        // with equity 6,000 and net income 1,500 it is 4,500.
        var retainedEarnings = TotalEquity - netIncome;

        // Calculated rows belong to no account, so their AccountId stays at its default value.
        EquityItems.Add(new BalanceSheetLineItem
        {
            Name = "Retained Earnings",
            Amount = retainedEarnings,
            IsCalculated = true
        });

        EquityItems.Add(new BalanceSheetLineItem
        {
            Name = "Net Income",
            Amount = netIncome,
            IsCalculated = true
        });

        // Check if balanced
        IsBalanced = Math.Abs(TotalAssets - (TotalLiabilities + TotalEquity)) < 0.01m;

        // Equity rows are ignored here because they are always added; a date with no classified
        // accounts still reports no data.
        HasData = CurrentAssets.Any() || FixedAssets.Any() ||
                  CurrentLiabilities.Any() || LongTermLiabilities.Any();
    }

    /// <summary>
    /// Rebuilds the existing get-only collection in place, so bindings stay attached and see the
    /// change through collection notifications. OrderByDescending is stable, so items of equal
    /// magnitude keep their previous relative order.
    /// </summary>
    private static void SortByDefaultOrder(ObservableCollection<BalanceSheetLineItem> collection)
    {
        var sorted = collection.OrderByDescending(x => Math.Abs(x.Amount)).ToList();
        collection.Clear();
        foreach (var item in sorted)
            collection.Add(item);
    }

    /// <summary>
    /// A user-chosen column sort reorders all five sections, equity included.
    /// </summary>
    protected override void ApplyCurrentSort()
    {
        SortBalanceSheetSection(CurrentAssets);
        SortBalanceSheetSection(FixedAssets);
        SortBalanceSheetSection(CurrentLiabilities);
        SortBalanceSheetSection(LongTermLiabilities);
        SortBalanceSheetSection(EquityItems);
    }

    /// <summary>
    /// Equity is left out here, so after a reset it keeps whatever order it had, not necessarily
    /// Retained Earnings then Net Income.
    /// </summary>
    protected override void RestoreDefaultSort()
    {
        SortByDefaultOrder(CurrentAssets);
        SortByDefaultOrder(FixedAssets);
        SortByDefaultOrder(CurrentLiabilities);
        SortByDefaultOrder(LongTermLiabilities);
    }

    private void SortBalanceSheetSection(ObservableCollection<BalanceSheetLineItem> collection)
    {
        // The column names map to the row's value, and an unknown column yields null. The last
        // argument gives the same magnitude ordering that SortByDefaultOrder uses.
        SortCollection(collection, SortColumn, SortAscending,
            (item, col) => col switch
            {
                "Name" => item.Name,
                "AccountType" => item.AccountType,
                "Amount" => item.Amount,
                _ => null
            },
            items => items.OrderByDescending(x => Math.Abs(x.Amount)));
    }

    protected override async Task PerformExportAsync(ExportFormat format)
    {
        // Only CSV is built here; every other format goes to the base implementation.
        if (format == ExportFormat.Csv)
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine($"Balance Sheet");
            sb.AppendLine($"As of {AsOfDate:MMMM d, yyyy}");
            sb.AppendLine();

            sb.AppendLine("ASSETS");
            sb.AppendLine();
            sb.AppendLine("Current Assets");
            foreach (var item in CurrentAssets)
            {
                // Names are wrapped in quotes so a comma inside a name stays one field; amounts
                // are written with two decimals.
                sb.AppendLine($"\"{item.Name}\",{item.Amount:F2}");
            }
            sb.AppendLine($"Total Current Assets,{TotalCurrentAssets:F2}");
            sb.AppendLine();
            sb.AppendLine("Fixed Assets");
            foreach (var item in FixedAssets)
            {
                sb.AppendLine($"\"{item.Name}\",{item.Amount:F2}");
            }
            sb.AppendLine($"Total Fixed Assets,{TotalFixedAssets:F2}");
            sb.AppendLine();
            sb.AppendLine($"TOTAL ASSETS,{TotalAssets:F2}");
            sb.AppendLine();

            sb.AppendLine("LIABILITIES");
            sb.AppendLine();
            sb.AppendLine("Current Liabilities");
            foreach (var item in CurrentLiabilities)
            {
                sb.AppendLine($"\"{item.Name}\",{item.Amount:F2}");
            }
            sb.AppendLine($"Total Current Liabilities,{TotalCurrentLiabilities:F2}");
            sb.AppendLine();
            sb.AppendLine("Long-term Liabilities");
            foreach (var item in LongTermLiabilities)
            {
                sb.AppendLine($"\"{item.Name}\",{item.Amount:F2}");
            }
            sb.AppendLine($"Total Long-term Liabilities,{TotalLongTermLiabilities:F2}");
            sb.AppendLine();
            sb.AppendLine($"TOTAL LIABILITIES,{TotalLiabilities:F2}");
            sb.AppendLine();

            sb.AppendLine("EQUITY");
            foreach (var item in EquityItems)
            {
                sb.AppendLine($"\"{item.Name}\",{item.Amount:F2}");
            }
            sb.AppendLine($"TOTAL EQUITY,{TotalEquity:F2}");
            sb.AppendLine();
            // Liabilities plus equity is recomputed here and equals TOTAL ASSETS because equity
            // was derived from those same totals.
            sb.AppendLine($"TOTAL LIABILITIES & EQUITY,{TotalLiabilities + TotalEquity:F2}");

            // The file goes to the user's Documents folder under a name built from the as-of date,
            // so a second export for the same date replaces the earlier file.
            var fileName = $"BalanceSheet-{AsOfDate:yyyy-MM-dd}.csv";
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), fileName);
            await File.WriteAllTextAsync(path, sb.ToString());
        }
        else
        {
            await base.PerformExportAsync(format);
        }
    }

    protected override byte[] GeneratePdfBytes()
    {
        // The PDF merges current and fixed assets into one list, and likewise the two liability
        // groups, without subtotals; rows keep their on-screen order.
        var assetLines = CurrentAssets.Concat(FixedAssets).Select(a => new ReportLineItem
        {
            Name = a.Name,
            CurrentAmount = a.Amount
        }).ToList();

        var liabilityLines = CurrentLiabilities.Concat(LongTermLiabilities).Select(l => new ReportLineItem
        {
            Name = l.Name,
            CurrentAmount = l.Amount
        }).ToList();

        var data = new BalanceSheetReportData
        {
            Title = ReportTitle,
            AsOfDate = AsOfDate,
            AssetLines = assetLines,
            TotalAssets = TotalAssets,
            LiabilityLines = liabilityLines,
            TotalLiabilities = TotalLiabilities,
            EquityLines = EquityItems.Select(e => new ReportLineItem
            {
                Name = e.Name,
                CurrentAmount = e.Amount
            }).ToList(),
            TotalEquity = TotalEquity
        };

        // ReportCompanyName comes from the base class and appears alongside the report data in the
        // document.
        var doc = new BalanceSheetReportDocument(data, ReportCompanyName);
        return doc.GeneratePdf();
    }
}

public partial class BalanceSheetLineItem : ViewModelBase
{
    /// <summary>
    /// Stays at its default value for the calculated equity rows.
    /// </summary>
    [ObservableProperty]
    private Guid _accountId;

    [ObservableProperty]
    private string _name = string.Empty;

    [ObservableProperty]
    private string _accountType = string.Empty;

    /// <summary>
    /// Holds the signed balance for assets, the absolute balance for liabilities, and the derived
    /// value for equity rows.
    /// </summary>
    [ObservableProperty]
    private decimal _amount;

    /// <summary>
    /// Set to true only on the Retained Earnings and Net Income rows, which do not come from
    /// accounts.
    /// </summary>
    [ObservableProperty]
    private bool _isCalculated;
}
