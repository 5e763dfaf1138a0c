namespace RenlaRa.Application.Budgets.DTOs;

/// <summary>
/// Spending summary for a single category with historical data
/// </summary>
public record CategorySpendingSummaryDto
{
    /// <summary>
    /// Category ID
    /// </summary>
    public Guid CategoryId { get; init; }

    /// <summary>
    /// Category name
    /// </summary>
    public string CategoryName { get; init; } = string.Empty;

    /// <summary>
    /// Total spending in the historical period
    /// </summary>
    public decimal TotalSpent { get; init; }

    /// <summary>
    /// Average monthly spending over the historical period
    /// </summary>
    public decimal MonthlyAverage { get; init; }

    /// <summary>
    /// Highest spending in a single month
    /// </summary>
    public decimal HighestMonth { get; init; }

    /// <summary>
    /// Lowest spending in a single month
    /// </summary>
    public decimal LowestMonth { get; init; }

    /// <summary>
    /// Number of transactions
    /// </summary>
    public int TransactionCount { get; init; }

    /// <summary>
    /// Number of months with spending data
    /// </summary>
    public int MonthsWithSpending { get; init; }

    /// <summary>
    /// Suggested budget amount based on historical average
    /// </summary>
    public decimal SuggestedBudget { get; init; }

    /// <summary>
    /// Monthly breakdown of spending
    /// </summary>
    public IReadOnlyList<MonthlySpendingDto> MonthlyBreakdown { get; init; } = [];
}

/// <summary>
/// Spending for a single month
/// </summary>
public record MonthlySpendingDto
{
    /// <summary>
    /// Year of the month
    /// </summary>
    public int Year { get; init; }

    /// <summary>
    /// Month number (1-12)
    /// </summary>
    public int Month { get; init; }

    /// <summary>
    /// Total spent in the month
    /// </summary>
    public decimal Amount { get; init; }

    /// <summary>
    /// Number of transactions in the month
    /// </summary>
    public int TransactionCount { get; init; }
}

/// <summary>
/// Overall spending analysis summary for a time period
/// </summary>
public record SpendingAnalysisSummaryDto
{
    /// <summary>
    /// Start date of the analysis period
    /// </summary>
    public DateOnly StartDate { get; init; }

    /// <summary>
    /// End date of the analysis period
    /// </summary>
    public DateOnly EndDate { get; init; }

    /// <summary>
    /// Number of months in the analysis period
    /// </summary>
    public int MonthsCovered { get; init; }

    /// <summary>
    /// Total spending in the period
    /// </summary>
    public decimal TotalSpending { get; init; }

    /// <summary>
    /// Average monthly spending total (all categories)
    /// </summary>
    public decimal AverageMonthlyTotal { get; init; }

    /// <summary>
    /// Per-category spending breakdown
    /// </summary>
    public IReadOnlyList<CategorySpendingSummaryDto> Categories { get; init; } = [];
}
