/*
 * Holds one month's editable budget amount for data binding, with the month's full and short
 * names; the toolkit generates a public Amount property that raises change notifications.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;

namespace RenlaRa.Desktop.ViewModels.Budgets;

public partial class MonthlyBudgetAmountViewModel : ObservableObject
{
    public int Month { get; }

    public string MonthName { get; }
    public string ShortName { get; }

    [ObservableProperty]
    private decimal _amount;

    public MonthlyBudgetAmountViewModel(int month)
    {
        Month = month;
        // The year only completes the date, and names follow the current culture; a month outside
        // 1 to 12 makes the DateTime constructor throw.
        MonthName = new DateTime(2024, month, 1).ToString("MMMM");
        ShortName = new DateTime(2024, month, 1).ToString("MMM");
    }
}
