namespace RenlaRa.Application.StatementExtractor.DTOs;

/// <summary>
/// Result of parser validation against a PDF.
/// </summary>
public record ParserValidationResult
{
    public bool Success { get; init; }
    public int TransactionCount { get; init; }
    public bool BalancePassed { get; init; }
    /// <summary>
    /// Starts as an empty list rather than null, so callers can enumerate or add warnings without a
    /// null check.
    /// </summary>
    public List<string> Warnings { get; init; } = new();
    public string? ErrorMessage { get; init; }
    public List<ParsedTransactionPreview> Transactions { get; init; } = new();
    public BalanceValidationResult? BalanceValidation { get; init; }
}

/// <summary>
/// Preview of a parsed transaction for validation display.
/// </summary>
public record ParsedTransactionPreview
{
    /// <summary>
    /// The null-forgiving initializer only silences the nullable warning; the value stays null
    /// unless an initializer sets it.
    /// </summary>
    public string Date { get; init; } = null!;
    public string Description { get; init; } = null!;
    public decimal Amount { get; init; }
    public string Type { get; init; } = null!;
}

/// <summary>
/// Result of balance reconciliation check.
/// </summary>
public record BalanceValidationResult
{
    public bool Passed { get; init; }
    /// <summary>
    /// Nullable so that a missing balance is distinct from a zero balance.
    /// </summary>
    public decimal? ExpectedBeginningBalance { get; init; }
    public decimal? ExpectedEndingBalance { get; init; }
    public decimal? CalculatedEndingBalance { get; init; }
    public decimal? Difference { get; init; }
    /// <summary>
    /// Tracked separately from the result's own TransactionCount; the shown code does not keep the
    /// two equal.
    /// </summary>
    public int TransactionCount { get; init; }
}
