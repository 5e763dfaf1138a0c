namespace RenlaRa.Application.Budgets.DTOs;

/// <summary>
/// Income broken down by source (category or payee).
/// </summary>
public record IncomeSourceDto
{
    /// <summary>Category ID if income came through a category, null for payee-based income</summary>
    public Guid? CategoryId { get; init; }

    /// <summary>Category name or "Uncategorized"</summary>
    public string CategoryName { get; init; } = string.Empty;

    /// <summary>Primary payee (employer name) from the largest transactions</summary>
    public string PayeeName { get; init; } = string.Empty;

    /// <summary>Total income from this source during the period</summary>
    public decimal TotalAmount { get; init; }

    /// <summary>Average monthly income from this source</summary>
    public decimal MonthlyAverage { get; init; }

    /// <summary>Number of transactions from this source</summary>
    public int OccurrenceCount { get; init; }

    /// <summary>Estimated paycheck frequency (Monthly, BiWeekly, etc.)</summary>
    public IncomeFrequency EstimatedFrequency { get; init; }

    /// <summary>True if this appears to be a regular recurring income source</summary>
    public bool IsRegular { get; init; }

    /// <summary>Percentage of total income attributable to this source</summary>
    public decimal PercentOfTotal { get; init; }
}
