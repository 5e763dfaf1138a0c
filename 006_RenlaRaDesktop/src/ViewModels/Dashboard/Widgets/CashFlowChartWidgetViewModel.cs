/*
 * Builds a monthly income-versus-expenses column chart and its totals for a dashboard widget.
 * LoadDataAsync sends one transaction search through the mediator, for the range passed to
 * SetDateRange or else the current month and the five before it. It drops transfers, sums income
 * and expenses overall and per month, and fills months that have no rows with zeros so each month
 * gets a bar and a label. The chart collections are then rebuilt on the Avalonia UI thread.
 * SetDateRange only stores the range, so it must be called before LoadDataAsync to take effect.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Application.Common.Models;
using RenlaRa.Application.Transactions.DTOs;
using RenlaRa.Application.Transactions.Queries.SearchTransactions;
using LiveChartsCore;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using MediatR;
using SkiaSharp;

namespace RenlaRa.Desktop.ViewModels.Dashboard.Widgets;

public partial class CashFlowChartWidgetViewModel : ViewModelBase
{
    private readonly IMediator _mediator;
    /// <summary>
    /// Stays null until SetDateRange is called; while null, LoadDataAsync charts its default
    /// six-month window.
    /// </summary>
    private DateRange? _dateRange;

    private const string IncomeColor = "#10B981";
    private const string ExpenseColor = "#EF4444";

    public ObservableCollection<ISeries> ChartSeries { get; } = [];
    /// <summary>
    /// Each axis collection starts with one element so that InitializeAxes can replace index 0.
    /// </summary>
    public ObservableCollection<Axis> XAxes { get; } = [new Axis()];
    public ObservableCollection<Axis> YAxes { get; } = [new Axis()];

    [ObservableProperty]
    private decimal _totalIncome;

    [ObservableProperty]
    private decimal _totalExpenses;

    [ObservableProperty]
    private decimal _netCashFlow;

    [ObservableProperty]
    private bool _isPositive;

    [ObservableProperty]
    private bool _isExpanded = true;

    public CashFlowChartWidgetViewModel(IMediator mediator)
    {
        _mediator = mediator;
        InitializeAxes();
    }

    /// <summary>
    /// Leaves the mediator null, so LoadDataAsync returns at once without querying.
    /// </summary>
    public CashFlowChartWidgetViewModel()
    {
        _mediator = null!;
        InitializeAxes();
    }

    public void SetDateRange(DateRange dateRange)
    {
        _dateRange = dateRange;
    }

    private void InitializeAxes()
    {
        // Expenses are plotted as positive magnitudes, so the axis starts at zero. Labels shorten
        // thousands: 12,400 becomes "$12k" and 950 stays "$950".
        YAxes[0] = new Axis
        {
            Labeler = value => value >= 1000
                ? $"${value / 1000:N0}k"
                : $"${value:N0}",
            MinLimit = 0,
            LabelsPaint = new SolidColorPaint(SKColor.Parse("#94A3B8")),
        };
    }

    [RelayCommand]
    private void ToggleExpanded()
    {
        IsExpanded = !IsExpanded;
    }

    [RelayCommand]
    public async Task LoadDataAsync()
    {
        if (_mediator is null)
            return;

        IsLoading = true;
        ClearError();

        try
        {
            var today = DateOnly.FromDateTime(DateTime.Today);
            var firstOfMonth = new DateOnly(today.Year, today.Month, 1);
            // Going back five months from the first of this month gives six months including the
            // current one, e.g. the sixth month of a year starts the window at the first day of
            // the first month.
            var rangeStart = firstOfMonth.AddMonths(-5);
            var chartRange = _dateRange ?? DateRange.Custom(rangeStart, today);

            // Only one page of at most 10,000 rows is read, so the totals and bars cover no more
            // rows than that.
            var query = new SearchTransactionsQuery(
                DateRange: chartRange,
                Page: 1,
                PageSize: 10_000);

            var result = await _mediator.Send(query);
            // Transfers are dropped, and rows with this category name as well.
            var allTransactions = result.Items
                .Where(t => !t.IsTransfer && t.CategoryName != "[Transfer]").ToList();

            // Sign decides the side: positive amounts are income, negative ones are expenses
            // stored as absolute values, and zero amounts count in neither.
            TotalIncome = allTransactions
                .Where(t => t.Amount > 0).Sum(t => t.Amount);
            TotalExpenses = allTransactions
                .Where(t => t.Amount < 0).Sum(t => Math.Abs(t.Amount));
            NetCashFlow = TotalIncome - TotalExpenses;
            IsPositive = NetCashFlow >= 0;

            var monthlyGroups = allTransactions
                .GroupBy(t => new { t.Date.Year, t.Date.Month })
                .Select(g => new
                {
                    g.Key.Year,
                    g.Key.Month,
                    Income = g.Where(t => t.Amount > 0).Sum(t => t.Amount),
                    Expenses = g.Where(t => t.Amount < 0).Sum(t => Math.Abs(t.Amount)),
                })
                .OrderBy(g => g.Year)
                .ThenBy(g => g.Month)
                .ToList();

            var rangeStartMonth = new DateOnly(chartRange.Start.Year, chartRange.Start.Month, 1);
            var rangeEndMonth = new DateOnly(chartRange.End.Year, chartRange.End.Month, 1);
            // Counts both end months, e.g. November of one year to February of the next gives 1 *
            // 12 + 2 - 11 + 1 = 4.
            var totalMonths =
                (rangeEndMonth.Year - rangeStartMonth.Year) * 12
                + rangeEndMonth.Month - rangeStartMonth.Month + 1;

            var allMonths = Enumerable
                .Range(0, totalMonths)
                .Select(i => rangeStartMonth.AddMonths(i))
                .Select(d => new { d.Year, d.Month })
                .ToList();

            var filledData = allMonths.Select(m =>
            {
                // A month with no transactions has no group, so its income and expenses fall back
                // to 0.
                var existing = monthlyGroups.FirstOrDefault(g =>
                    g.Year == m.Year && g.Month == m.Month);
                return new
                {
                    m.Year,
                    m.Month,
                    Income = existing?.Income ?? 0m,
                    Expenses = existing?.Expenses ?? 0m,
                };
            }).ToList();

            // The series and axis collections are bound to the chart, so they are changed on the
            // UI thread.
            await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
            {
                ChartSeries.Clear();
                // The label axis is rebuilt on each load so its labels match the new month list.
                XAxes.Clear();

                var incomeValues = filledData.Select(d => d.Income).ToList();
                var expenseValues = filledData.Select(d => d.Expenses).ToList();
                // Labels hold only the short month name, so a range longer than twelve months
                // repeats names.
                var labels = filledData
                    .Select(d => new DateTime(d.Year, d.Month, 1).ToString("MMM"))
                    .ToList();

                ChartSeries.Add(new LiveChartsCore.SkiaSharpView.ColumnSeries<decimal>
                {
                    Name = "Income",
                    Values = incomeValues,
                    Fill = new SolidColorPaint(SKColor.Parse(IncomeColor)),
                    MaxBarWidth = 20,
                    Rx = 2,
                    Ry = 2,
                });

                ChartSeries.Add(new LiveChartsCore.SkiaSharpView.ColumnSeries<decimal>
                {
                    Name = "Expenses",
                    Values = expenseValues,
                    Fill = new SolidColorPaint(SKColor.Parse(ExpenseColor)),
                    MaxBarWidth = 20,
                    Rx = 2,
                    Ry = 2,
                });

                XAxes.Add(new Axis
                {
                    Labels = labels,
                    LabelsRotation = 0,
                    LabelsPaint = new SolidColorPaint(SKColor.Parse("#94A3B8")),
                });
            });
        }
        catch (Exception ex)
        {
            SetError(ex.Message);
        }
        finally
        {
            // Runs after success or failure, so the loading flag never stays set.
            IsLoading = false;
        }
    }
}
