/*
 * Immutable records describe a migration preview: overall counts and an optional date range,
 * per-account totals, sample transactions, and validation issues. Whether the import may proceed
 * is computed from the issue severities, not stored.
 */
namespace RenlaRa.Application.Import.QboMigration.DTOs;

/// <summary>
/// Preview of what will be imported during QBO migration.
/// </summary>
public record MigrationPreviewDto
{
    public DateOnly? StartDate { get; init; }
    public DateOnly? EndDate { get; init; }
    public int TotalTransactions { get; init; }
    public int DuplicateCount { get; init; }
    public int NewAccountCount { get; init; }
    public int ExistingAccountCount { get; init; }
    public int NewCategoryCount { get; init; }
    public int ExistingCategoryCount { get; init; }
    public int NewPayeeCount { get; init; }

    /// <summary>
    /// These default to empty collections, so readers such as CanImport can enumerate them when an
    /// initializer leaves them unset.
    /// </summary>
    public IReadOnlyList<AccountPreviewDto> AccountPreviews { get; init; } = [];
    public IReadOnlyList<TransactionPreviewDto> SampleTransactions { get; init; } = [];
    public IReadOnlyList<ValidationIssueDto> ValidationIssues { get; init; } = [];

    /// <summary>
    /// True when no issue has Error severity; issues of any other severity do not block import.
    /// With an empty list, All returns true, so a preview built without issues can import.
    /// </summary>
    public bool CanImport => ValidationIssues.All(v => v.Severity != ValidationSeverity.Error);
}

/// <summary>
/// Account-level preview within the migration.
/// </summary>
public record AccountPreviewDto
{
    public required string QboAccountName { get; init; }
    public required string RenlaRaAccountName { get; init; }
    public bool IsNewAccount { get; init; }
    public int TransactionCount { get; init; }
    public decimal TotalDeposits { get; init; }
    public decimal TotalWithdrawals { get; init; }
    public decimal Balance { get; init; }
    public bool FlipSign { get; init; }
}

/// <summary>
/// Single transaction in migration preview.
/// </summary>
public record TransactionPreviewDto
{
    public DateOnly Date { get; init; }
    public required string AccountName { get; init; }
    public required string Payee { get; init; }
    public decimal Amount { get; init; }
    public string? Category { get; init; }
    public string? Memo { get; init; }
}

/// <summary>
/// A validation issue found during migration preview.
/// </summary>
public record ValidationIssueDto
{
    public required string Message { get; init; }
    /// <summary>
    /// Severity is not required, so an issue created without it gets the enum's default (zero)
    /// value.
    /// </summary>
    public ValidationSeverity Severity { get; init; }
    public string? AccountName { get; init; }
    public string? CategoryName { get; init; }
}
