/*
 * Holds one editable budget line for a category, with a suggested amount, the chosen amount, the
 * monthly average and an optional AI adjustment reason. Label, color, difference and formatted
 * text are all derived from these observable fields.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;

namespace RenlaRa.Desktop.ViewModels.Budgets;

public partial class BudgetItemViewModel : ObservableObject
{
    [ObservableProperty]
    private string _categoryName = string.Empty;

    [ObservableProperty]
    private string _groupName;

    [ObservableProperty]
    private decimal _suggestedAmount;

    [ObservableProperty]
    private decimal _amount;

    [ObservableProperty]
    private decimal _monthlyAverage;

    [ObservableProperty]
    private bool _isSelected = true;

    [ObservableProperty]
    private string _aiAdjustmentReason;

    /// <summary>
    /// Defaults to 2, which is labeled Important.
    /// </summary>
    [ObservableProperty]
    private int _priorityLevel = 2;  // 1=Essential, 2=Important, 3=Savings, 4=Discretionary

    [ObservableProperty]
    private bool _isHighSpendingAlert;

    [ObservableProperty]
    private decimal _potentialSavings;

    public bool HasAIEnhancement => !string.IsNullOrEmpty(AiAdjustmentReason);

    /// <summary>
    /// Any value outside 1 to 4 gets an empty label.
    /// </summary>
    public string PriorityLabel => PriorityLevel switch
    {
        1 => "Essential",
        2 => "Important",
        3 => "Savings",
        4 => "Discretionary",
        _ => ""
    };

    /// <summary>
    /// Values outside 1 to 4 fall back to the same gray as Discretionary.
    /// </summary>
    public string PriorityColor => PriorityLevel switch
    {
        1 => "#EF4444",  // Red - Essential
        2 => "#F59E0B",  // Amber - Important
        3 => "#10B981",  // Green - Savings
        4 => "#6B7280",  // Gray - Discretionary
        _ => "#6B7280"
    };

    /// <summary>
    /// Positive when the amount exceeds the suggestion. For example, Amount 120 and SuggestedAmount
    /// 100 give 20.
    /// </summary>
    public decimal Difference => Amount - SuggestedAmount;

    public string FormattedSuggested => SuggestedAmount.ToString("C");
    /// <summary>
    /// An average of zero or less shows "-" instead of a currency value.
    /// </summary>
    public string FormattedAverage => MonthlyAverage > 0 ? MonthlyAverage.ToString("C") : "-";

    public Guid CategoryId { get; set; }
}
