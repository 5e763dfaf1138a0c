namespace RenlaRa.Application.Budgets.DTOs;

/// <summary>
/// Income for a specific month.
/// </summary>
public record MonthlyIncomeDto
{
    /// <summary>Calendar year</summary>
    public int Year { get; init; }

    /// <summary>Calendar month (1-12)</summary>
    public int Month { get; init; }

    /// <summary>Total income received this month</summary>
    public decimal TotalIncome { get; init; }

    /// <summary>Number of income transactions this month</summary>
    public int TransactionCount { get; init; }
}
