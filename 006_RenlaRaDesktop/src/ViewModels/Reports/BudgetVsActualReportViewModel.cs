/*
 * Loads the budgets for a chosen year through MediatR, picks one, and fetches that budget's annual
 * view to fill the summary totals, the category rows and the monthly totals used for display,
 * sorting and export. Navigation or a year change runs LoadBudgetsAsync, whose SelectedBudget
 * assignment triggers OnSelectedBudgetChanged, which either starts the base class refresh or
 * clears everything. LoadReportDataAsync writes ReportData and the bound collections. The CSV
 * export and the PDF builder read this state later, so they reflect the most recent load.
 */
using System.Collections.ObjectModel;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using MediatR;
using RenlaRa.Application.Budgets.DTOs;
using RenlaRa.Application.Budgets.Queries.GetAnnualBudgetView;
using RenlaRa.Application.Budgets.Queries.GetBudgets;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.Services.Reporting;
using RenlaRa.Desktop.Services.Reporting.Documents;
using RenlaRa.Application.Export.Models;

namespace RenlaRa.Desktop.ViewModels.Reports;

// BudgetVsActualCategoryRow is the one in BudgetVsActualCategoryRow.cs.

/// <summary>
/// Budget vs Actual report showing budgeted vs actual spending by category.
/// </summary>
public partial class BudgetVsActualReportViewModel : ReportViewModelBase, INavigationAware
{
    [ObservableProperty]
    private int _selectedYear;

    [ObservableProperty]
    private BudgetDto? _selectedBudget;

    [ObservableProperty]
    private AnnualBudgetViewDto? _reportData;

    [ObservableProperty]
    private decimal _totalBudget;

    [ObservableProperty]
    private decimal _totalActual;

    [ObservableProperty]
    private decimal _totalVariance;

    [ObservableProperty]
    private decimal _percentageUsed;

    [ObservableProperty]
    private int _categoriesOverBudget;

    [ObservableProperty]
    private int _categoriesUnderBudget;

    public ObservableCollection<int> AvailableYears { get; } = [];
    public ObservableCollection<BudgetDto> AvailableBudgets { get; } = [];
    public ObservableCollection<BudgetVsActualCategoryRow> Categories { get; } = [];
    public ObservableCollection<MonthlyTotalDto> MonthlyTotals { get; } = [];

    /// <inheritdoc/>
    public override bool ShowDateRangeFilter => false;

    public BudgetVsActualReportViewModel(
        IMediator mediator,
        INavigationService navigationService,
        IDesktopSettingsService? settingsService = null,
        ICacheInvalidationService? cacheInvalidationService = null)
        : base(mediator, navigationService, settingsService, cacheInvalidationService)
    {
        ReportTitle = "Budget vs Actual";

        var currentYear = DateTime.Today.Year;
        // Lists the years from next year down to five years back, newest first: for a current year
        // Y that is Y+1 through Y-5, seven entries.
        for (var year = currentYear + 1; year >= currentYear - 5; year--)
            AvailableYears.Add(year);
        // Assigns the backing field rather than the property, so OnSelectedYearChanged does not
        // run and no budget load starts in the constructor; loading waits for OnNavigatedTo.
        _selectedYear = currentYear;
    }

    public void OnNavigatedTo(object? parameter)
    {
        // Starts the load without awaiting it; LoadBudgetsAsync catches its own exceptions and
        // reports them through SetError. The navigation parameter is not used.
        _ = LoadBudgetsAsync();
    }

    public void OnNavigatedFrom()
    {
    }

    partial void OnSelectedYearChanged(int value)
    {
        // Reloading the budgets for the new year also reselects a budget, which in turn refreshes
        // or clears the report.
        _ = LoadBudgetsAsync();
    }

    partial void OnSelectedBudgetChanged(BudgetDto? value)
    {
        // A null budget clears the current rows and totals.
        if (value != null)
            RefreshDataAsync();
        else
        {
            ReportData = null;
            Categories.Clear();
            MonthlyTotals.Clear();
            TotalBudget = TotalActual = TotalVariance = PercentageUsed = 0;
            CategoriesOverBudget = CategoriesUnderBudget = 0;
        }
    }

    private async Task LoadBudgetsAsync()
    {
        IsLoading = true;
        ClearError();

        try
        {
            // Asks only for active budgets of the selected year.
            var query = new GetBudgetsQuery(SelectedYear, ActiveOnly: true);
            var budgets = await Mediator.Send(query);

            AvailableBudgets.Clear();
            foreach (var budget in budgets)
                AvailableBudgets.Add(budget);

            // Prefers an active budget, falls back to the first one, and becomes null when the
            // year has no budgets, which clears the previous report data.
            SelectedBudget = budgets.FirstOrDefault(b => b.IsActive) ?? budgets.FirstOrDefault();
        }
        catch (Exception ex)
        {
            SetError($"Failed to load budgets: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <inheritdoc/>
    protected override async Task LoadReportDataAsync()
    {
        if (SelectedBudget == null)
            return;

        // The "All" filter and a missing filter both send null, so the query applies no
        // business-type restriction; any other filter sends its FilterValue.
        var businessType = SelectedBusinessTypeFilter?.IsAll == true
            ? null
            : SelectedBusinessTypeFilter?.FilterValue;

        // Only the budget id identifies the data here; the year is left null.
        var query = new GetAnnualBudgetViewQuery(BudgetId: SelectedBudget.Id, Year: null, BusinessTypeFilter: businessType);
        var data = await Mediator.Send(query);

        ReportData = data;

        if (ReportData != null)
        {
            TotalBudget = ReportData.GrandTotalBudget;
            TotalActual = ReportData.GrandTotalActual;
            TotalVariance = ReportData.GrandTotalVariance;
            // Rounded to one decimal, so a budget of 1200 with 900 spent gives 75.0. A zero budget
            // yields 0 instead of dividing by zero.
            PercentageUsed = TotalBudget > 0
                ? Math.Round((TotalActual / TotalBudget) * 100, 1)
                : 0;

            // A negative variance counts as over budget and zero or positive counts as under, so
            // the two counts always add up to the number of categories.
            CategoriesOverBudget = ReportData.Categories.Count(c => c.TotalVariance < 0);
            CategoriesUnderBudget = ReportData.Categories.Count(c => c.TotalVariance >= 0);

            Categories.Clear();
            foreach (var cat in ReportData.Categories)
            {
                // Each row gets its own list copy of the category's months.
                Categories.Add(new BudgetVsActualCategoryRow
                {
                    CategoryId = cat.CategoryId,
                    CategoryName = cat.CategoryName,
                    ParentCategoryName = cat.ParentCategoryName,
                    TotalBudget = cat.TotalBudget,
                    TotalActual = cat.TotalActual,
                    TotalVariance = cat.TotalVariance,
                    AllowRollover = cat.AllowRollover,
                    RolloverAmount = cat.RolloverAmount,
                    Months = cat.Months.ToList()
                });
            }

            MonthlyTotals.Clear();
            foreach (var total in ReportData.MonthlyTotals)
                MonthlyTotals.Add(total);
        }
    }

    /// <inheritdoc/>
    protected override void UpdateReportSubtitle()
    {
        // Produces, for example, "Household - Y", or "Year Y" when no budget is selected. A
        // non-All filter appends "(Name Only)".
        var subtitle = SelectedBudget != null ? $"{SelectedBudget.Name} - {SelectedYear}" : $"Year {SelectedYear}";
        if (SelectedBusinessTypeFilter != null && !SelectedBusinessTypeFilter.IsAll)
            subtitle += $" ({SelectedBusinessTypeFilter.DisplayName} Only)";
        ReportSubtitle = subtitle;
    }

    /// <inheritdoc/>
    protected override void ApplyCurrentSort()
    {
        // Column names outside the switch map to null; the final argument orders by category name.
        SortCollection(Categories, SortColumn, SortAscending,
            (item, col) => col switch
            {
                "CategoryName" => item.CategoryName,
                "TotalBudget" => item.TotalBudget,
                "TotalActual" => item.TotalActual,
                "TotalVariance" => item.TotalVariance,
                "PercentageUsed" => item.PercentageUsed,
                _ => null
            },
            items => items.OrderBy(x => x.CategoryName));
    }

    /// <inheritdoc/>
    protected override void RestoreDefaultSort()
    {
        // Passes no column and a selector that always returns null, leaving the category-name
        // ordering as the only one given.
        SortCollection(Categories, null, true,
            (_, _) => null,
            items => items.OrderBy(x => x.CategoryName));
    }

    /// <inheritdoc/>
    protected override async Task PerformExportAsync(ExportFormat format)
    {
        // Only CSV with loaded data takes this custom layout; other formats, or CSV before any
        // data is loaded, go to the base export.
        if (format == ExportFormat.Csv && ReportData != null)
        {
            // Custom export for budget vs actual with monthly data
            var csv = new System.Text.StringBuilder();
            csv.AppendLine($"Budget vs Actual Report - {SelectedBudget?.Name} ({SelectedYear})");
            csv.AppendLine();
            
            // Summary
            csv.AppendLine("Summary");
            // Invariant formatting keeps a period as the decimal separator, so 1234.5 becomes
            // "1234.50" and no comma from a local culture splits the field.
            csv.AppendLine(FormattableString.Invariant($"Total Budget,{TotalBudget:F2}"));
            csv.AppendLine(FormattableString.Invariant($"Total Actual,{TotalActual:F2}"));
            csv.AppendLine(FormattableString.Invariant($"Total Variance,{TotalVariance:F2}"));
            csv.AppendLine(FormattableString.Invariant($"Percentage Used,{PercentageUsed:F1}%"));
            csv.AppendLine();

            // Header row with months
            csv.Append("Category");
            // Each month adds three header columns taken from MonthlyTotals. Category rows take
            // their month cells from each category's own Months, so those must come in the same
            // order and count to line up.
            foreach (var month in ReportData.MonthlyTotals)
                csv.Append($",{month.MonthName} Budget,{month.MonthName} Actual,{month.MonthName} Variance");
            csv.AppendLine(",Total Budget,Total Actual,Total Variance");

            // Category rows
            foreach (var cat in ReportData.Categories)
            {
                // The name is wrapped in quotes so a comma inside a category name stays in one
                // field.
                csv.Append($"\"{cat.CategoryName}\"");
                foreach (var month in cat.Months)
                    csv.Append(FormattableString.Invariant($",{month.Budget:F2},{month.Actual:F2},{month.Variance:F2}"));
                csv.AppendLine(FormattableString.Invariant($",{cat.TotalBudget:F2},{cat.TotalActual:F2},{cat.TotalVariance:F2}"));
            }

            // Totals row
            csv.Append("TOTAL");
            // The totals row uses the per-month totals from ReportData and the grand totals held
            // in the view model's properties.
            foreach (var month in ReportData.MonthlyTotals)
                csv.Append(FormattableString.Invariant($",{month.TotalBudget:F2},{month.TotalActual:F2},{month.TotalVariance:F2}"));
            csv.AppendLine(FormattableString.Invariant($",{TotalBudget:F2},{TotalActual:F2},{TotalVariance:F2}"));

            var defaultDir = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            var fileName = $"BudgetVsActual-{SelectedYear}.csv";
            // The file goes to the user's Documents folder and is named by year only, so a later
            // export for the same year replaces the earlier file whatever budget it was for.
            await File.WriteAllTextAsync(Path.Combine(defaultDir, fileName), csv.ToString());
        }
        else
        {
            await base.PerformExportAsync(format);
        }
    }

    /// <inheritdoc/>
    protected override byte[]? GeneratePdfBytes()
    {
        // Without loaded data or a selected budget there is no PDF, and null is returned.
        if (ReportData == null || SelectedBudget == null)
            return null;

        // The period is the full calendar year of SelectedYear. Categories are read from the bound
        // collection, so the PDF follows the current sort order. Only the budgeted and actual
        // figures per category are passed.
        var pdfData = new BudgetVsActualReportData
        {
            Title = $"Budget vs Actual - {SelectedBudget.Name}",
            StartDate = new DateTime(SelectedYear, 1, 1),
            EndDate = new DateTime(SelectedYear, 12, 31),
            PeriodLabel = SelectedYear.ToString(),
            Categories = Categories.Select(c => new BudgetCategoryData
            {
                Category = c.CategoryName,
                Budgeted = c.TotalBudget,
                Actual = c.TotalActual
            }).ToList(),
            TotalBudgeted = TotalBudget,
            TotalActual = TotalActual
        };

        var document = new BudgetVsActualReportDocument(pdfData, ReportCompanyName);
        return document.GeneratePdf();
    }
}
