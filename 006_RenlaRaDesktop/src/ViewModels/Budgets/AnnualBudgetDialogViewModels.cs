/*
 * Wraps one category row of annual budget data for display. Totals pass straight through from the
 * DTO, while quarter, focused-month and per-month figures are worked out from the Months list,
 * indexed by month minus one. FocusedMonth starts at the current calendar month, and changing it
 * raises change notifications for the four focused-month values. The edit, delete and rollover
 * commands only hand the row to callbacks set by its owner. MonthOption is a plain pairing of a
 * month number with a display name.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Application.Budgets.DTOs;

namespace RenlaRa.Desktop.ViewModels.Budgets;

/// <summary>
/// Data for rendering one category row in the annual budget management dialog.
/// </summary>
public partial class BudgetCategoryRowViewModel : ObservableObject
{
    private readonly AnnualBudgetCategoryRowDto _dto;

    /// <summary>
    /// Each change raises PropertyChanged for the four focused-month values, because they are
    /// computed and have no backing fields that could notify on their own.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FocusedMonthBudget))]
    [NotifyPropertyChangedFor(nameof(FocusedMonthActual))]
    [NotifyPropertyChangedFor(nameof(FocusedMonthRemaining))]
    [NotifyPropertyChangedFor(nameof(FocusedMonthUsedPercent))]
    private int _focusedMonth;

    [ObservableProperty]
    private bool _isSelected;

    public BudgetCategoryRowViewModel(AnnualBudgetCategoryRowDto dto)
    {
        _dto = dto;
        // Defaults to today's month, so a newly built row shows the current month's figures
        // without the owner setting anything.
        _focusedMonth = DateTime.Today.Month;
    }

    public Guid BudgetCategoryId => _dto.BudgetCategoryId;
    public Guid CategoryId => _dto.CategoryId;
    public string CategoryName => _dto.CategoryName;
    public string? ParentCategoryName => _dto.ParentCategoryName;
    public bool IsIncome => _dto.IsIncome;
    public bool AllowRollover => _dto.AllowRollover;
    public decimal RolloverAmount => _dto.RolloverAmount;
    public decimal TotalBudget => _dto.TotalBudget;
    public decimal TotalActual => _dto.TotalActual;
    public decimal TotalVariance => _dto.TotalVariance;

    public decimal Q1Budget => GetQuarterBudget(1);
    public decimal Q1Actual => GetQuarterActual(1);
    public decimal Q2Budget => GetQuarterBudget(2);
    public decimal Q2Actual => GetQuarterActual(2);
    public decimal Q3Budget => GetQuarterBudget(3);
    public decimal Q3Actual => GetQuarterActual(3);
    public decimal Q4Budget => GetQuarterBudget(4);
    public decimal Q4Actual => GetQuarterActual(4);

    private decimal GetQuarterBudget(int quarter)
    {
        // Quarter 1 skips 0 months and quarter 3 skips 6, so Q3 sums Months[6..8]; if Months is
        // shorter, Take returns fewer items instead of throwing.
        var startMonth = (quarter - 1) * 3;
        return Months.Skip(startMonth).Take(3).Sum(m => m.Budget);
    }

    private decimal GetQuarterActual(int quarter)
    {
        var startMonth = (quarter - 1) * 3;
        return Months.Skip(startMonth).Take(3).Sum(m => m.Actual);
    }

    public IReadOnlyList<MonthlyBudgetCellDto> Months => _dto.Months;

    public decimal FocusedMonthBudget
    {
        get
        {
            // Months outside 1–12 read as 0 rather than indexing out of range; month 1 maps to
            // Months[0].
            if (FocusedMonth < 1 || FocusedMonth > 12) return 0;
            return Months[FocusedMonth - 1].Budget;
        }
    }

    public decimal FocusedMonthActual
    {
        get
        {
            if (FocusedMonth < 1 || FocusedMonth > 12) return 0;
            return Months[FocusedMonth - 1].Actual;
        }
    }

    public decimal FocusedMonthRemaining => FocusedMonthBudget - FocusedMonthActual;

    public int FocusedMonthUsedPercent
    {
        get
        {
            // A zero or negative budget yields 0, which also avoids dividing by zero.
            if (FocusedMonthBudget <= 0) return 0;
            // The ratio is rounded, then capped at 100. For example, 85 spent of 200 gives 42.5,
            // which Math.Round's default banker's rounding turns into 42, while 250 of 200 reports
            // 100.
            return (int)Math.Min(100, Math.Round((FocusedMonthActual / FocusedMonthBudget) * 100));
        }
    }

    /// <summary>
    /// These callbacks are assigned by whoever owns the row; while they are null, the matching
    /// commands do nothing.
    /// </summary>
    public Action<BudgetCategoryRowViewModel>? OnEditRequested { get; set; }
    public Action<BudgetCategoryRowViewModel>? OnDeleteRequested { get; set; }
    public Action<BudgetCategoryRowViewModel>? OnAdjustRolloverRequested { get; set; }

    public AnnualBudgetCategoryRowDto GetDto() => _dto;

    [RelayCommand]
    private void Edit() => OnEditRequested?.Invoke(this);

    [RelayCommand]
    private void Delete() => OnDeleteRequested?.Invoke(this);

    [RelayCommand]
    private void AdjustRollover() => OnAdjustRolloverRequested?.Invoke(this);

    public decimal GetBudgetForMonth(int month)
    {
        if (month < 1 || month > 12) return 0;
        return Months[month - 1].Budget;
    }

    public decimal GetActualForMonth(int month)
    {
        if (month < 1 || month > 12) return 0;
        return Months[month - 1].Actual;
    }

    public decimal GetRemainingForMonth(int month) => GetBudgetForMonth(month) - GetActualForMonth(month);

    public int GetUsagePercentForMonth(int month)
    {
        var budget = GetBudgetForMonth(month);
        var actual = GetActualForMonth(month);
        if (budget <= 0) return 0;
        return (int)Math.Min(100, Math.Round((actual / budget) * 100));
    }

    /// <summary>
    /// Returns 2 at 100% or more, 1 from 80%, and 0 otherwise. Since usage is capped and a month
    /// with no budget reads 0%, such a month always has status 0.
    /// </summary>
    public int GetStatusForMonth(int month)
    {
        var usagePercent = GetUsagePercentForMonth(month);
        if (usagePercent >= 100) return 2;
        if (usagePercent >= 80) return 1;
        return 0;
    }
}

public class MonthOption
{
    public int Month { get; set; }
    public string Name { get; set; } = string.Empty;
}
