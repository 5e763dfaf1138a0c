/*
 * Carries one category's suggested budget allocation, plus the tunable rates for building such a
 * budget. The rate options are fractions of income, so 0.05 means 5 percent.
 */
using RenlaRa.Domain.Budgeting.ValueObjects;
using System;

namespace RenlaRa.Application.Budgets.DTOs;

public record BudgetAllocationDto
{
    public Guid CategoryId { get; init; }
    public string CategoryName { get; init; } = string.Empty;
    public ExpenseTier Tier { get; init; }
    public int PriorityOrder { get; init; }
    public decimal HistoricalAverage { get; init; }
    public decimal AllocatedAmount { get; init; }
    /// <summary>
    /// Negative when the allocation is below history: allocated 400 against an average of 500 gives
    /// -100.
    /// </summary>
    public decimal Difference => AllocatedAmount - HistoricalAverage;
    public decimal PercentOfIncome { get; init; }
    public string AdjustmentReason { get; init; } = string.Empty;
    public bool IsReducedFromHistory { get; init; }
    /// <summary>
    /// Derived from Tier, so it cannot disagree with it.
    /// </summary>
    public bool IsEssential => Tier == ExpenseTier.Essential;
    public bool IsFixed { get; init; }
}

public record SmartBudgetOptions
{
    public decimal MinimumSavingsRate { get; init; } = 0.05m;
    public decimal TargetSavingsRate { get; init; } = 0.20m;
    public decimal EmergencyBufferRate { get; init; } = 0.05m;
    public bool EnforceIncomeLimit { get; init; } = true;
    public decimal MaxHousingPercent { get; init; } = 0.35m;
    public decimal MaxDiscretionaryCategoryPercent { get; init; } = 0.10m;

    /// <summary>
    /// Builds a new instance on each access, so callers never share one options object.
    /// </summary>
    public static SmartBudgetOptions Default => new();
}
