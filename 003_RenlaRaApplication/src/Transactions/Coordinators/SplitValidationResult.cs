namespace RenlaRa.Application.Transactions.Coordinators;

/// <summary>
/// Represents a single line item in a split transaction.
/// </summary>
public record SplitLineRequest
{
    /// <summary>
    /// Description of this split line.
    /// </summary>
    public string Description { get; init; } = string.Empty;

    /// <summary>
    /// Amount for this split line. Positive for money in, negative for money out.
    /// </summary>
    public decimal Amount { get; init; }

    /// <summary>
    /// Optional category ID to assign to this split portion.
    /// </summary>
    public Guid? CategoryId { get; init; }

    /// <summary>
    /// Optional additional note for this split line.
    /// </summary>
    public string? Memo { get; init; }

    /// <summary>
    /// Optional Amazon category for this split line.
    /// </summary>
    public string? AmazonCategory { get; init; }
}

/// <summary>
/// Validation result for split line creation or modification.
/// </summary>
public record SplitValidationResult
{
    /// <summary>
    /// Whether the split lines are valid.
    /// </summary>
    public bool IsValid { get; init; }

    /// <summary>
    /// Difference between split total and original transaction amount.
    /// </summary>
    public decimal Difference { get; init; }

    /// <summary>
    /// Validation error message if the split lines are invalid.
    /// </summary>
    public string? Error { get; init; }

    /// <summary>
    /// Difference defaults to zero, meaning the split lines add up to the original amount exactly.
    /// </summary>
    public static SplitValidationResult Valid(decimal difference = 0) => new()
    {
        IsValid = true,
        Difference = difference
    };

    /// <summary>
    /// The difference can be passed along with the error so a caller can show by how much the lines
    /// are off.
    /// </summary>
    public static SplitValidationResult Invalid(string error, decimal difference = 0) => new()
    {
        IsValid = false,
        Error = error,
        Difference = difference
    };
}
