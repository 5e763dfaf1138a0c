/*
 * Drives a tax-year summary report. The constructor offers six calendar years, newest first, and
 * preselects the current one; it loads no data itself. LoadDataAsync, exposed as a command by the
 * RelayCommand attribute, sends a query for SelectedTaxYear through the mediator. It copies the
 * returned totals and category rows into observable properties and builds one pie slice per
 * positive-amount category. DrilldownCategory reads the same SelectedTaxYear to open a modal
 * category report covering that year's dates, so the year selection is the state both paths share.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LiveChartsCore;
using LiveChartsCore.Kernel;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Extensions;
using LiveChartsCore.SkiaSharpView.Painting;
using MediatR;
using RenlaRa.Application.Queries.Reports;
using RenlaRa.Desktop.ViewModels.Dashboard;
using RenlaRa.Desktop.ViewModels.Transactions;
using RenlaRa.Desktop.ViewModels.Widgets;
using RenlaRa.Desktop.Windows;
using RenlaRa.Desktop.Views.Reports.Dialogs;
using RenlaRa.Desktop.ViewModels.Reports.Dialogs;
using RenlaRa.Domain.Transactions;
using RenlaRa.Domain.Widgets;
using RenlaRa.Infrastructure.Data.Persistence;
using SkiaSharp;

namespace RenlaRa.Desktop.ViewModels.Reports;

public partial class TaxYearItem : ObservableObject
{
    [ObservableProperty]
    public partial int Year { get; set; }

    [ObservableProperty]
    public partial DateOnly StartDate { get; set; }

    [ObservableProperty]
    public partial DateOnly EndDate { get; set; }

    public TaxYearItem(int year)
    {
        // A year maps to the full calendar year, e.g. 2024 gives 2024-01-01 through 2024-12-31;
        // DrilldownCategory later uses these dates as the report range.
        Year = year;
        StartDate = new DateOnly(year, 1, 1);
        EndDate = new DateOnly(year, 12, 31);
    }

    /// <summary>
    /// Returns only the year, so a control that shows the item through ToString displays e.g.
    /// "2024".
    /// </summary>
    public override string ToString() => Year.ToString();
}

public partial class TaxCategoryRow : ObservableObject
{
    [ObservableProperty]
    public partial Guid CategoryId { get; set; }

    [ObservableProperty]
    public partial string CategoryName { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string? ScheduleCLine { get; set; }

    [ObservableProperty]
    public partial decimal Amount { get; set; }

    /// <summary>
    /// Copied unchanged from the query result; no scaling is applied here.
    /// </summary>
    [ObservableProperty]
    public partial decimal Percentage { get; set; }

    [ObservableProperty]
    public partial int TransactionCount { get; set; }
}

public partial class TaxSummaryReportViewModel : ObservableObject
{
    private readonly IMediator _mediator;
    private readonly IDbContextFactory _dbFactory;

    [ObservableProperty]
    public partial ObservableCollection<TaxYearItem> TaxYears { get; private set; } = [];

    [ObservableProperty]
    public partial TaxYearItem? SelectedTaxYear { get; set; }

    [ObservableProperty]
    public partial bool IsLoading { get; set; }

    [ObservableProperty]
    public partial decimal TotalIncome { get; set; }

    [ObservableProperty]
    public partial decimal TotalDeductibleExpenses { get; set; }

    [ObservableProperty]
    public partial decimal TotalOtherExpenses { get; set; }

    [ObservableProperty]
    public partial decimal EstimatedNetProfit { get; set; }

    [ObservableProperty]
    public partial bool HasDeductibleExpenses { get; set; }

    [ObservableProperty]
    public partial bool IsDeductibleExpanded { get; set; } = true;

    [ObservableProperty]
    public partial ObservableCollection<TaxCategoryRow> DeductibleExpenses { get; private set; } = [];

    /// <summary>
    /// Built by hand in the constructor rather than generated, so each row's command can receive
    /// the clicked TaxCategoryRow.
    /// </summary>
    [ObservableProperty]
    public partial IRelayCommand<TaxCategoryRow>? DrilldownCategoryCommand { get; private set; }

    [ObservableProperty]
    public partial bool HasOtherExpenses { get; set; }

    [ObservableProperty]
    public partial bool IsOtherExpensesExpanded { get; set; } = true;

    [ObservableProperty]
    public partial ObservableCollection<TaxCategoryRow> OtherBusinessExpenses { get; private set; } = [];

    [ObservableProperty]
    public partial ObservableCollection<ISeries> ChartSeries { get; private set; } = [];

    public TaxSummaryReportViewModel(IMediator mediator, IDbContextFactory dbFactory)
    {
        _mediator = mediator;
        _dbFactory = dbFactory;

        // Uses the local clock's year, so the list follows the machine's date.
        var currentYear = DateTime.Now.Year;
        // Counts down inclusively from the current year to five years back, giving six items; in
        // 2025 that is 2025, 2024, 2023, 2022, 2021, 2020.
        for (int y = currentYear; y >= currentYear - 5; y--)
        {
            TaxYears.Add(new TaxYearItem(y));
        }

        // The loop always adds the current year first, so that item becomes the selection.
        SelectedTaxYear = TaxYears.FirstOrDefault(t => t.Year == currentYear) ?? TaxYears.FirstOrDefault();

        DrilldownCategoryCommand = new RelayCommand<TaxCategoryRow>(DrilldownCategory);
    }

    [RelayCommand]
    public async Task LoadDataAsync()
    {
        // With no year selected the method returns before touching IsLoading or any results.
        if (SelectedTaxYear == null) return;

        IsLoading = true;
        // The finally block clears IsLoading even when the query throws; the exception still
        // reaches the caller.
        try
        {
            var result = await _mediator.Send(new GetTaxYearSummaryQuery(SelectedTaxYear.Year));
            
            TotalIncome = result.TotalIncome;
            TotalDeductibleExpenses = result.TotalDeductibleExpenses;
            TotalOtherExpenses = result.TotalOtherExpenses;
            EstimatedNetProfit = result.EstimatedNetProfit;

            // The existing collection is cleared and refilled rather than replaced (its setter is
            // private), so bound views keep the same instance and stale rows from the previous
            // year are removed.
            DeductibleExpenses.Clear();
            foreach (var row in result.DeductibleExpenses)
            {
                DeductibleExpenses.Add(new TaxCategoryRow
                {
                    CategoryId = row.CategoryId,
                    CategoryName = row.CategoryName,
                    ScheduleCLine = row.ScheduleCLine,
                    Amount = row.Amount,
                    Percentage = row.Percentage,
                    TransactionCount = row.TransactionCount
                });
            }

            OtherBusinessExpenses.Clear();
            foreach (var row in result.OtherBusinessExpenses)
            {
                OtherBusinessExpenses.Add(new TaxCategoryRow
                {
                    CategoryId = row.CategoryId,
                    CategoryName = row.CategoryName,
                    ScheduleCLine = row.ScheduleCLine,
                    Amount = row.Amount,
                    Percentage = row.Percentage,
                    TransactionCount = row.TransactionCount
                });
            }

            ChartSeries.Clear();
            // Eight colors cycled by modulo; colorIndex is shared by both loops, so other-expense
            // slices continue the sequence, e.g. 5 deductible plus 4 other rows give the ninth
            // slice index 8 % 8 = 0, reusing SteelBlue.
            var colors = new[]
            {
                SKColors.SteelBlue,
                SKColors.Crimson,
                SKColors.ForestGreen,
                SKColors.Goldenrod,
                SKColors.MediumPurple,
                SKColors.DarkOrange,
                SKColors.Teal,
                SKColors.Orchid
            };

            int colorIndex = 0;
            // Only positive amounts become slices, so zero or negative categories still appear in
            // the tables but not in the chart; each category is its own single-value series, which
            // gives it its own name.
            foreach (var row in result.DeductibleExpenses.Where(r => r.Amount > 0))
            {
                ChartSeries.Add(new PieSeries<decimal>
                {
                    Name = row.CategoryName,
                    Values = [row.Amount],
                    Fill = new SolidColorPaint(colors[colorIndex % colors.Length])
                });
                colorIndex++;
            }

            foreach (var row in result.OtherBusinessExpenses.Where(r => r.Amount > 0))
            {
                ChartSeries.Add(new PieSeries<decimal>
                {
                    Name = row.CategoryName,
                    Values = [row.Amount],
                    Fill = new SolidColorPaint(colors[colorIndex % colors.Length])
                });
                colorIndex++;
            }

            // Flags come from the tables, which include zero-amount rows, so a section can show
            // while the chart has no slice for it.
            HasDeductibleExpenses = DeductibleExpenses.Any();
            HasOtherExpenses = OtherBusinessExpenses.Any();
        }
        finally
        {
            IsLoading = false;
        }
    }

    private void DrilldownCategory(TaxCategoryRow? row)
    {
        if (row == null || SelectedTaxYear == null) return;

        // Name and FullName both receive the category name because the row carries no separate
        // full name.
        var catItem = new Models.CategoryListItem
        {
            Id = row.CategoryId,
            Name = row.CategoryName,
            FullName = row.CategoryName
        };

        var item = new DashboardItem(new CategoryReportWidgetConfig
        {
            SelectedCategory = catItem,
            StartDate = SelectedTaxYear.StartDate,
            EndDate = SelectedTaxYear.EndDate
        });

        // The value PushDialog returns is handed to the modal view model as its onClose argument.
        var onClose = MainWindow.PushDialog(row.CategoryName);

        var vm = new CategoryReportModalViewModel(
            _mediator,
            _dbFactory,
            item,
            onClose,
            "Map Categories to Schedule C Lines",
            () => MainWindow.PushDialog("Map Categories to Schedule C Lines"));

        var window = new CategoryReportDialog(vm);

        // The window is registered as an overlay before it is shown.
        MainWindow.RegisterOverlayWindow(window);
        // Loading starts without being awaited, so it runs while the modal is open; ShowDialog
        // relies on MainWindow.Instance being set.
        _ = vm.LoadDataCommand.ExecuteAsync(null);
        window.ShowDialog(MainWindow.Instance!);
    }
}
