namespace RenlaRa.Application.Budgets.DTOs;

/// <summary>
/// Comprehensive income analysis for smart budget allocation.
/// Provides insight into income patterns and stability.
/// </summary>
public record IncomeAnalysisSummaryDto
{
    /// <summary>Start date of analysis period</summary>
    public DateOnly StartDate { get; init; }

    /// <summary>End date of analysis period</summary>
    public DateOnly EndDate { get; init; }

    /// <summary>Number of months included in analysis</summary>
    public int MonthsCovered { get; init; }

    /// <summary>Total income received during period</summary>
    public decimal TotalIncome { get; init; }

    /// <summary>Average monthly income</summary>
    public decimal AverageMonthlyIncome { get; init; }

    /// <summary>Median monthly income (more robust against outliers)</summary>
    public decimal MedianMonthlyIncome { get; init; }

    /// <summary>Lowest month income in period</summary>
    public decimal LowestMonthIncome { get; init; }

    /// <summary>Highest month income in period</summary>
    public decimal HighestMonthIncome { get; init; }

    /// <summary>Breakdown by income source</summary>
    public IReadOnlyList<IncomeSourceDto> IncomeSources { get; init; } = [];

    /// <summary>Monthly income breakdown</summary>
    public IReadOnlyList<MonthlyIncomeDto> MonthlyBreakdown { get; init; } = [];

    /// <summary>Income stability assessment</summary>
    public IncomeStability Stability { get; init; }

    /// <summary>Description of income stability</summary>
    public string StabilityDescription { get; init; } = string.Empty;

    /// <summary>
    /// Recommended budgetable income after applying conservative planning buffer.
    /// Based on average monthly income minus buffer for stability.
    /// </summary>
    public decimal RecommendedBudgetableIncome { get; init; }

    /// <summary>
    /// Human-readable assessment of income adequacy.
    /// </summary>
    public string IncomeAssessment { get; init; } = string.Empty;

    /// <summary>True if income analysis has sufficient data (minimum 2 months)</summary>
    public bool HasSufficientData => MonthsCovered >= 2
                                     && TotalIncome > 0;
}
