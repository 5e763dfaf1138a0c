/*
 * Holds one category's budget-versus-actual totals, rollover settings and per-month cells as
 * bindable properties, from which the percentage used and the over-budget flag are computed on
 * each read.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using RenlaRa.Application.Budgets.DTOs;

namespace RenlaRa.Desktop.ViewModels.Reports;

public partial class BudgetVsActualCategoryRow : ViewModelBase
{
    [ObservableProperty]
    private Guid _categoryId;

    [ObservableProperty]
    private string _categoryName = string.Empty;

    [ObservableProperty]
    private string? _parentCategoryName;

    [ObservableProperty]
    private decimal _totalBudget;

    [ObservableProperty]
    private decimal _totalActual;

    [ObservableProperty]
    private decimal _totalVariance;

    [ObservableProperty]
    private bool _allowRollover;

    [ObservableProperty]
    private decimal _rolloverAmount;

    /// <summary>
    /// Percentage of budget used, rounded to one decimal place.
    /// </summary>
    public decimal PercentageUsed =>
        TotalBudget > 0 ? Math.Round(TotalActual / TotalBudget * 100, 1) : 0;

    /// <summary>
    /// Reads only TotalVariance, so a variance of -0.01 marks the row over budget while exactly
    /// zero does not.
    /// </summary>
    public bool IsOverBudget => TotalVariance < 0;

    [ObservableProperty]
    private List<MonthlyBudgetCellDto> _months = [];
}
