namespace RenlaRa.Application.Budgets.DTOs;

/// <summary>
/// Result of automatic budget allocation calculation.
/// Contains suggested allocations and detailed breakdown.
/// </summary>
public class SmartBudgetAllocationResult
{
    /// <summary>True if allocation was calculated successfully</summary>
    public bool Success { get; init; }

    /// <summary>Error message if allocation failed</summary>
    public string? ErrorMessage { get; init; }

    /// <summary>Monthly income the percentages are based on</summary>
    public decimal MonthlyIncome { get; init; }

    /// <summary>Income available for budgeting</summary>
    public decimal BudgetableIncome { get; init; }

    /// <summary>Emergency savings deducted before allocation</summary>
    public decimal EmergencyBuffer { get; init; }

    /// <summary>Total allocated for essential categories</summary>
    public decimal TotalEssentials { get; init; }

    /// <summary>Total allocated for important categories</summary>
    public decimal TotalImportant { get; init; }

    /// <summary>Total allocated for savings categories</summary>
    public decimal TotalSavings { get; init; }

    /// <summary>Total allocated for discretionary spending</summary>
    public decimal TotalDiscretionary { get; init; }

    /// <summary>Total allocated across all tiers</summary>
    public decimal TotalAllocated { get; init; }

    /// <summary>Remaining unallocated income</summary>
    public decimal Unallocated { get; init; }

    /// <summary>Individual category allocations</summary>
    public IReadOnlyList<BudgetAllocationDto> Allocations { get; init; } = [];

    /// <summary>Warnings about allocation health</summary>
    public IReadOnlyList<string> Warnings { get; init; } = [];

    /// <summary>Recommendations for improving allocation</summary>
    public IReadOnlyList<string> Recommendations { get; init; } = [];

    /// <summary>Health score of the allocation</summary>
    public BudgetHealthScore HealthScore { get; init; }

    /// <summary>Percentage of income allocated to essentials</summary>
    public decimal EssentialsPercent => MonthlyIncome > 0
        ? Math.Round(TotalEssentials / MonthlyIncome * 100, 1)
        : 0;

    /// <summary>Percentage of income allocated to savings</summary>
    public decimal SavingsPercent => MonthlyIncome > 0
        ? Math.Round(TotalSavings / MonthlyIncome * 100, 1)
        : 0;

    /// <summary>Percentage of income allocated to important purposes</summary>
    public decimal ImportantPercent => MonthlyIncome > 0
        ? Math.Round(TotalImportant / MonthlyIncome * 100, 1)
        : 0;

    /// <summary>Percentage of income allocated to discretionary spending</summary>
    public decimal DiscretionaryPercent => MonthlyIncome > 0
        ? Math.Round(TotalDiscretionary / MonthlyIncome * 100, 1)
        : 0;

    /// <summary>Historical average monthly spending from received transactions</summary>
    public decimal HistoricalMonthlySpending { get; init; }

    /// <summary>
    /// Difference between historical spending and net monthly income.
    /// Positive value means spending exceeds net income (overspending).
    /// Negative value means spending is under net income (underspending).
    /// </summary>
    public decimal SpendingVsIncomeGap { get; init; }

    /// <summary>
    /// Builds a failed result with only Success and ErrorMessage set. Every amount stays zero, so
    /// all four percentage properties return 0 through their MonthlyIncome guard rather than
    /// dividing by zero. Allocations, Warnings and Recommendations stay empty lists, never null, so
    /// callers can iterate them without checks. HealthScore takes the enum's default value, so
    /// callers should read Success before trusting it. The percentages are computed against
    /// MonthlyIncome, not BudgetableIncome, so after an emergency buffer they can sum to less than
    /// 100. For example, with income 4000 and essentials 1800, EssentialsPercent is 45.0, rounded
    /// to one decimal.
    /// </summary>
    public static SmartBudgetAllocationResult Failed(string errorMessage) => new()
    {
        Success = false,
        ErrorMessage = errorMessage
    };
}
