namespace RenlaRa.Application.Budgets.DTOs;

/// <summary>
/// DTO representing an annual budget view with all months and categories.
/// </summary>
public record AnnualBudgetViewDto
{
    /// <summary>
    /// The budget's unique identifier.
    /// </summary>
    public Guid BudgetId { get; init; }

    /// <summary>
    /// The budget's name.
    /// </summary>
    public string BudgetName { get; init; } = string.Empty;

    /// <summary>
    /// The budget year.
    /// </summary>
    public int Year { get; init; }

    /// <summary>
    /// The currency code for this budget.
    /// </summary>
    public string CurrencyCode { get; init; } = "USD";

    /// <summary>
    /// Budget data organized by category (rows).
    /// </summary>
    public IReadOnlyList<AnnualBudgetCategoryRowDto> Categories { get; init; } = [];

    /// <summary>
    /// Monthly totals across all categories (columns summary).
    /// </summary>
    public IReadOnlyList<MonthlyTotalDto> MonthlyTotals { get; init; } = [];

    /// <summary>
    /// Grand total for the entire year across all categories and months.
    /// </summary>
    public decimal GrandTotalBudget { get; init; }

    /// <summary>
    /// Grand total actual for the entire year.
    /// </summary>
    public decimal GrandTotalActual { get; init; }

    /// <summary>
    /// Grand total variance for the entire year.
    /// </summary>
    public decimal GrandTotalVariance => GrandTotalBudget - GrandTotalActual;
}

/// <summary>
/// DTO representing a single budget category row across all months.
/// </summary>
public record AnnualBudgetCategoryRowDto
{
    /// <summary>
    /// The budget category ID.
    /// </summary>
    public Guid BudgetCategoryId { get; init; }

    /// <summary>
    /// The category ID.
    /// </summary>
    public Guid CategoryId { get; init; }

    /// <summary>
    /// The category name.
    /// </summary>
    public string CategoryName { get; init; } = string.Empty;

    /// <summary>
    /// The parent category name (if any).
    /// </summary>
    public string? ParentCategoryName { get; init; }

    /// <summary>
    /// Whether this is an income category.
    /// </summary>
    public bool IsIncome { get; init; }

    /// <summary>
    /// Whether rollover is enabled for this category.
    /// </summary>
    public bool AllowRollover { get; init; }

    /// <summary>
    /// The current rollover amount for this category.
    /// </summary>
    public decimal RolloverAmount { get; init; }

    /// <summary>
    /// Monthly data for each month (1-12).
    /// </summary>
    public IReadOnlyList<MonthlyBudgetCellDto> Months { get; init; } = [];

    /// <summary>
    /// Total budget for the year (sum of all months).
    /// </summary>
    public decimal TotalBudget { get; init; }

    /// <summary>
    /// Total actual for the year (sum of all months).
    /// </summary>
    public decimal TotalActual { get; init; }

    /// <summary>
    /// Total variance for the year (TotalBudget - TotalActual).
    /// </summary>
    public decimal TotalVariance => TotalBudget - TotalActual;
}

/// <summary>
/// DTO representing a single month's budget data for a category.
/// </summary>
public record MonthlyBudgetCellDto
{
    /// <summary>
    /// Month number (1-12).
    /// </summary>
    public int Month { get; init; }

    /// <summary>
    /// Month name (e.g., "January").
    /// </summary>
    public string MonthName { get; init; } = string.Empty;

    /// <summary>
    /// Budgeted amount for this month.
    /// </summary>
    public decimal Budget { get; init; }

    /// <summary>
    /// Effective budget including rollover.
    /// </summary>
    public decimal EffectiveBudget { get; init; }

    /// <summary>
    /// Actual spent amount for this month.
    /// </summary>
    public decimal Actual { get; init; }

    /// <summary>
    /// Variance (Budget - Actual).
    /// </summary>
    public decimal Variance => Budget - Actual;

    /// <summary>
    /// Percentage spent (Actual / Budget * 100).
    /// </summary>
    public decimal PercentageSpent => Budget > 0 ? Math.Round(Actual / Budget * 100, 1) : 0;

    /// <summary>
    /// Status indicator for this cell.
    /// </summary>
    public BudgetCellStatus Status { get; init; }

    /// <summary>
    /// Whether this is a past month.
    /// </summary>
    public bool IsPastMonth { get; init; }

    /// <summary>
    /// Whether this is the current month.
    /// </summary>
    public bool IsCurrentMonth { get; init; }
}

/// <summary>
/// DTO representing monthly totals across all categories.
/// </summary>
public record MonthlyTotalDto
{
    /// <summary>
    /// Month number (1-12).
    /// </summary>
    public int Month { get; init; }

    /// <summary>
    /// Month name (e.g., "January").
    /// </summary>
    public string MonthName { get; init; } = string.Empty;

    /// <summary>
    /// Total budgeted for this month across all categories.
    /// </summary>
    public decimal TotalBudget { get; init; }

    /// <summary>
    /// Total actual for this month across all categories.
    /// </summary>
    public decimal TotalActual { get; init; }

    /// <summary>
    /// Variance (TotalBudget - TotalActual).
    /// </summary>
    public decimal TotalVariance => TotalBudget - TotalActual;
}
