/*
 * Builds a net worth report from account balances. LoadReportDataAsync drives everything: it
 * queries balances through the mediator for the end date and totals assets minus liabilities. It
 * then calls GenerateHistoricalDataAsync, which sends one more query per month-end point, and uses
 * those points to work out the change and to fill the chart. The same end-date balances are also
 * grouped into asset and liability breakdowns. Sorting, CSV export and PDF generation read the
 * observable properties and collections as the last load left them, so they only reflect data
 * after a load has run.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using MediatR;
using RenlaRa.Application.Accounts.Queries.GetAccountBalancesAsOfDate;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.Services.Reporting;
using RenlaRa.Desktop.Services.Reporting.Documents;
using SkiaSharp;
using RenlaRa.Application.Export.Models;

namespace RenlaRa.Desktop.ViewModels.Reports;

public partial class NetWorthReportViewModel : ReportViewModelBase
{
    /// <summary>
    /// Drives the line, its translucent fill (alpha 30) and the point outlines of the net worth
    /// series.
    /// </summary>
    private const string NetWorthColor = "#3B82F6";
    private const string AssetColor = "#10B981";
    private const string LiabilityColor = "#EF4444";

    /// <summary>
    /// The balance query takes only a date, so business-type and tag filters would have nothing to
    /// narrow.
    /// </summary>
    public override bool ShowBusinessTypeFilter => false;
    public override bool ShowTagFilter => false;

    [ObservableProperty]
    private decimal _currentNetWorth;

    [ObservableProperty]
    private decimal _changeAmount;

    [ObservableProperty]
    private decimal _changePercent;

    [ObservableProperty]
    private bool _isChangePositive;

    [ObservableProperty]
    private decimal _totalAssets;

    [ObservableProperty]
    private decimal _totalLiabilities;

    [ObservableProperty]
    private string _periodDescription = string.Empty;

    public ObservableCollection<NetWorthBreakdownRowViewModel> AssetBreakdown { get; } = [];
    public ObservableCollection<NetWorthBreakdownRowViewModel> LiabilityBreakdown { get; } = [];
    public ObservableCollection<NetWorthDataPointViewModel> HistoryData { get; } = [];

    public ObservableCollection<ISeries> ChartSeries { get; } = [];
    /// <summary>
    /// Each axis collection starts with one Axis so index 0 can be replaced later rather than
    /// appended to.
    /// </summary>
    public ObservableCollection<Axis> XAxes { get; } = [new Axis()];
    public ObservableCollection<Axis> YAxes { get; } = [new Axis()];

    public NetWorthReportViewModel(
        IMediator mediator,
        INavigationService? navigationService = null,
        IDesktopSettingsService? settingsService = null,
        ICacheInvalidationService? cacheInvalidationService = null)
        : base(mediator, navigationService, settingsService, cacheInvalidationService)
    {
        ReportTitle = "Net Worth Over Time";
        HasGraph = true;
        InitializeAxes();
    }

    private void InitializeAxes()
    {
        // MinLimit is left unset so the axis range follows the data, including a negative net
        // worth.
        YAxes[0] = new Axis
        {
            Labeler = value => value.ToString("C0"),
            MinLimit = null
        };
    }

    /// <summary>
    /// Totals come from balances as of EndDate only; StartDate affects just how many history points
    /// are generated.
    /// </summary>
    protected override async Task LoadReportDataAsync()
    {
        // Get current balances
        var dateOnly = DateOnly.FromDateTime(EndDate);
        var currentBalances = await Mediator.Send(
            new GetAccountBalancesAsOfDateQuery(dateOnly));

        TotalAssets = currentBalances.Values
            .Where(a => a.FinancialClass == "Asset")
            .Sum(a => a.BalanceAsOfDate);

        // Liabilities are summed as absolute values, so a balance stored as -500 or 500 both add
        // 500 to the total.
        TotalLiabilities = currentBalances.Values
            .Where(a => a.FinancialClass == "Liability")
            .Sum(a => Math.Abs(a.BalanceAsOfDate));

        CurrentNetWorth = TotalAssets - TotalLiabilities;

        // Generate historical data points (one per month for last 12 months within date range)
        var historicalPoints = await GenerateHistoricalDataAsync();

        // Calculate change
        if (historicalPoints.Count > 1)
        {
            // The first point is the oldest month. If it is -2000 and current net worth is 1000,
            // the change is 3000 and the percent is 3000 / 2000 * 100 = 150.0. Dividing by the
            // absolute value keeps the percent's sign the same as the change's sign. A zero
            // starting point gives 0 rather than dividing by zero.
            var firstPoint = historicalPoints.First();
            ChangeAmount = CurrentNetWorth - firstPoint.NetWorth;
            ChangePercent = firstPoint.NetWorth != 0
                ? Math.Round(ChangeAmount / Math.Abs(firstPoint.NetWorth) * 100, 1)
                : 0;
            IsChangePositive = ChangeAmount >= 0;

            // Points mark month boundaries, so the count of intervals is one less: 13 points read
            // "over 12 months".
            var monthCount = historicalPoints.Count - 1;
            PeriodDescription = $"over {monthCount} month{(monthCount != 1 ? "s" : "")}";
        }

        // Create breakdowns
        var assetBreakdownData = currentBalances.Values
            .Where(a => a.FinancialClass == "Asset")
            .GroupBy(a => GetAccountGroupName(a.AccountType))
            .Select(g => new { Name = g.Key, Amount = g.Sum(a => a.BalanceAsOfDate) })
            .OrderByDescending(g => g.Amount)
            .ToList();

        // Groups use GetAccountGroupName and are ordered by amount, largest first. Liability
        // groups sum absolute balances, while asset groups sum signed balances.
        var liabilityBreakdownData = currentBalances.Values
            .Where(a => a.FinancialClass == "Liability")
            .GroupBy(a => GetAccountGroupName(a.AccountType))
            .Select(g => new { Name = g.Key, Amount = g.Sum(a => Math.Abs(a.BalanceAsOfDate)) })
            .OrderByDescending(g => g.Amount)
            .ToList();

        // Clear existing items first
        AssetBreakdown.Clear();
        // Clearing happens after both queries have finished, so a reload replaces the previous
        // rows instead of appending to them.
        LiabilityBreakdown.Clear();
        HistoryData.Clear();
        ChartSeries.Clear();

        foreach (var item in assetBreakdownData)
        {
            AssetBreakdown.Add(new NetWorthBreakdownRowViewModel
            {
                Name = item.Name,
                Amount = item.Amount,
                IsAsset = true
            });
        }

        foreach (var item in liabilityBreakdownData)
        {
            LiabilityBreakdown.Add(new NetWorthBreakdownRowViewModel
            {
                Name = item.Name,
                Amount = item.Amount,
                IsAsset = false
            });
        }

        // Populate history collection
        var chartValues = new List<decimal>();
        var chartLabels = new List<string>();

        foreach (var point in historicalPoints)
        {
            // Labels carry only the month abbreviation. With the 12-month cap, the first and last
            // points fall in the same calendar month and show the same label.
            HistoryData.Add(new NetWorthDataPointViewModel
            {
                Date = point.Date,
                DateLabel = point.Date.ToString("MMM"),
                NetWorth = point.NetWorth
            });
            // chartValues and chartLabels are filled in the same order, so label i names value i
            // on the chart.
            chartValues.Add(point.NetWorth);
            chartLabels.Add(point.Date.ToString("MMM"));
        }

        // Configure chart — add once at the end so the chart receives all items
        // at once rather than rebuilding incrementally on each Add().
        ChartSeries.Add(new LineSeries<decimal>
        {
            Name = "Net Worth",
            Values = chartValues,
            Stroke = new SolidColorPaint(SKColor.Parse(NetWorthColor)) { StrokeThickness = 3 },
            Fill = new SolidColorPaint(SKColor.Parse(NetWorthColor).WithAlpha(30)),
            GeometrySize = 8,
            GeometryStroke = new SolidColorPaint(SKColor.Parse(NetWorthColor)) { StrokeThickness = 2 },
            GeometryFill = new SolidColorPaint(SKColors.White)
        });

        // The X axis is replaced rather than mutated so the chart picks up the new label list.
        XAxes[0] = new Axis
        {
            Labels = chartLabels,
            LabelsRotation = 0
        };
    }

    /// <summary>
    /// Returns points from oldest to newest. Each point costs one mediator query, so a 12-month
    /// range sends 13 queries on top of the end-date query in LoadReportDataAsync.
    /// </summary>
    private async Task<List<(DateTime Date, decimal NetWorth)>> GenerateHistoricalDataAsync()
    {
        // Generate data points for the last 12 months (or available months in range)
        var points = new List<(DateTime Date, decimal NetWorth)>();
        var endDate = EndDate;

        // Determine how many months to go back (limit to 12 for chart purposes)
        var monthsInRange = Math.Max(1, (int)Math.Ceiling((EndDate - StartDate).TotalDays / 30));
        // A 90-day range gives ceil(3.0) = 3 months, and 400 days gives 14, capped to 12. Max(1,
        // …) ensures at least one month even when the range is shorter than a day or reversed.
        monthsInRange = Math.Min(monthsInRange, 12);

        // The loop runs inclusively down to 0, giving monthsInRange + 1 points; i = 0 is the end
        // date's own month.
        for (var i = monthsInRange; i >= 0; i--)
        {
            // AddMonths clamps the day to the target month's length, and only the year and month
            // are used below.
            var date = endDate.AddMonths(-i);
            // Use last day of month for consistency
            var monthEnd = new DateTime(date.Year, date.Month, DateTime.DaysInMonth(date.Year, date.Month));
            // Only the i = 0 point can land past EndDate, because every earlier month ends before
            // it. Clamping makes the last point use the same date as the current totals.
            if (monthEnd > endDate)
            {
                monthEnd = endDate;
            }

            var dateOnly = DateOnly.FromDateTime(monthEnd);
            var balances = await Mediator.Send(
                new GetAccountBalancesAsOfDateQuery(dateOnly));

            var assets = balances.Values.Where(a => a.FinancialClass == "Asset").Sum(a => a.BalanceAsOfDate);
            var liabilities = balances.Values.Where(a => a.FinancialClass == "Liability").Sum(a => Math.Abs(a.BalanceAsOfDate));
            var netWorth = assets - liabilities;

            // History values are rounded to cents, while CurrentNetWorth is not, so the change can
            // carry sub-cent differences.
            points.Add((monthEnd, Math.Round(netWorth, 2)));
        }

        return points;
    }

    /// <summary>
    /// Unlisted account types fall into "Other". Group names are also the breakdown row names shown
    /// and exported.
    /// </summary>
    private static string GetAccountGroupName(string accountType)
    {
        return accountType switch
        {
            "Checking" or "Savings" or "Cash" or "MoneyMarket" => "Cash & Banking",
            "Brokerage" or "TraditionalIRA" or "RothIRA" or "HSA" or "Plan529" or "Account401k" or "Account403b" or "RSU" or "CryptoWallet" => "Investments",
            "CreditCard" => "Credit Cards",
            "LineOfCredit" => "Lines of Credit",
            "Mortgage" or "AutoLoan" or "StudentLoan" or "PersonalLoan" or "HELOC" => "Loans",
            "RealEstate" or "Vehicle" => "Property & Assets",
            "OtherAsset" => "Other Assets",
            "AccountsReceivable" => "Business Receivables",
            "AccountsPayable" => "Business Payables",
            "OtherLiability" => "Other Liabilities",
            _ => "Other"
        };
    }

    /// <summary>
    /// Both sections are sorted independently with the same column and direction, so asset rows
    /// never mix with liability rows.
    /// </summary>
    protected override void ApplyCurrentSort()
    {
        SortNetWorthSection(AssetBreakdown);
        SortNetWorthSection(LiabilityBreakdown);
    }

    /// <summary>
    /// The default sort goes through the same path; SortNetWorthSection supplies the default
    /// ordering.
    /// </summary>
    protected override void RestoreDefaultSort()
    {
        SortNetWorthSection(AssetBreakdown);
        SortNetWorthSection(LiabilityBreakdown);
    }

    private void SortNetWorthSection(ObservableCollection<NetWorthBreakdownRowViewModel> collection)
    {
        // Only "Name" and "Amount" map to a sort key, and other columns yield null. The final
        // delegate orders rows by absolute amount, largest first.
        SortCollection(
            collection,
            SortColumn,
            SortAscending,
            (item, col) => col switch
            {
                "Name" => item.Name,
                "Amount" => item.Amount,
                _ => null
            },
            items => items.OrderByDescending(x => Math.Abs(x.Amount)));
    }

    /// <summary>
    /// Only CSV is built here; every other format goes to the base implementation.
    /// </summary>
    protected override async Task PerformExportAsync(ExportFormat format)
    {
        if (format == ExportFormat.Csv)
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine("Net Worth Report");
            // Invariant formatting keeps '.' as the decimal separator whatever the culture, so the
            // comma stays the only field separator.
            sb.AppendLine(FormattableString.Invariant($"Current Net Worth,{CurrentNetWorth:F2}"));
            sb.AppendLine(FormattableString.Invariant($"Change,{ChangeAmount:F2}"));
            sb.AppendLine(FormattableString.Invariant($"Change %,{ChangePercent:F1}%"));
            sb.AppendLine();
            sb.AppendLine("History");
            sb.AppendLine("Date,Net Worth");
            foreach (var point in HistoryData)
            {
                // History rows use full ISO dates rather than the month labels, so repeated month
                // names stay distinct.
                sb.AppendLine(FormattableString.Invariant($"{point.Date:yyyy-MM-dd},{point.NetWorth:F2}"));
            }
            sb.AppendLine();
            sb.AppendLine("Assets");
            foreach (var item in AssetBreakdown)
            {
                // Names are quoted so a comma inside a group name cannot split the field.
                sb.AppendLine(FormattableString.Invariant($"\"{item.Name}\",{item.Amount:F2}"));
            }
            sb.AppendLine(FormattableString.Invariant($"Total Assets,{TotalAssets:F2}"));
            sb.AppendLine();
            sb.AppendLine("Liabilities");
            foreach (var item in LiabilityBreakdown)
            {
                sb.AppendLine(FormattableString.Invariant($"\"{item.Name}\",{item.Amount:F2}"));
            }
            sb.AppendLine(FormattableString.Invariant($"Total Liabilities,{TotalLiabilities:F2}"));
            await SaveCsvAsync(sb.ToString());
            return;
        }

        await base.PerformExportAsync(format);
    }

    protected override byte[] GeneratePdfBytes()
    {
        // The PDF receives totals, change and breakdowns but none of the history points.
        var data = new RenlaRa.Desktop.Services.Reporting.NetWorthReportData
        {
            Title = ReportTitle,
            AsOfDate = EndDate,
            CurrentNetWorth = CurrentNetWorth,
            ChangeAmount = ChangeAmount,
            ChangePercent = ChangePercent,
            AssetBreakdown = AssetBreakdown.Select(a => new ReportLineItem
            {
                Name = a.Name,
                CurrentAmount = a.Amount
            }).ToList(),
            TotalAssets = TotalAssets,
            LiabilityBreakdown = LiabilityBreakdown.Select(l => new ReportLineItem
            {
                Name = l.Name,
                CurrentAmount = l.Amount
            }).ToList(),
            TotalLiabilities = TotalLiabilities
        };

        // The company name comes from the base view model and is passed alongside the data.
        var document = new NetWorthReportDocument(data, ReportCompanyName);
        return document.GeneratePdf();
    }
}
