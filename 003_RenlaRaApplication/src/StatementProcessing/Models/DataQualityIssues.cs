namespace RenlaRa.Application.StatementProcessing.Models;

/// <summary>
/// Represents a group of duplicate transactions.
/// </summary>
public record DuplicateGroup
{
    /// <summary>
    /// Row numbers of every transaction judged to belong to this group; empty by default, so a
    /// group built without rows lists none.
    /// </summary>
    public IReadOnlyList<int> RowNumbers { get; init; } = Array.Empty<int>();
    public decimal Amount { get; init; }
    public DateOnly Date { get; init; }
    public string Reason { get; init; } = string.Empty;
}

/// <summary>
/// Represents an anomaly flag found in transaction data.
/// </summary>
public record AnomalyFlag
{
    public int RowNumber { get; init; }
    public AnomalyType Type { get; init; }
    public string Description { get; init; } = string.Empty;
    /// <summary>
    /// Severity is kept apart from Type, so each may vary independently of the other.
    /// </summary>
    public AnomalySeverity Severity { get; init; }
}

/// <summary>
/// Represents a date range validation issue.
/// </summary>
public record DateRangeIssue
{
    /// <summary>
    /// Row number of the transaction whose date falls outside the accepted range.
    /// </summary>
    public int RowNumber { get; init; }
    public DateOnly Date { get; init; }
    public string Description { get; init; } = string.Empty;
}
