namespace RenlaRa.Application.Import.QboMigration.DTOs;

/// <summary>
/// Result of analyzing a QBO migration file.
/// Contains all extracted metadata needed to create accounts and import transactions.
/// </summary>
public record QboMigrationAnalysisDto
{
    /// <summary>
    /// Path to the analyzed file on disk
    /// </summary>
    public required string FilePath { get; init; }

    /// <summary>
    /// Original filename
    /// </summary>
    public required string FileName { get; init; }

    /// <summary>
    /// File size in bytes
    /// </summary>
    public required long FileSize { get; init; }

    /// <summary>
    /// Start date of transactions in the file
    /// </summary>
    public DateOnly? StartDate { get; init; }

    /// <summary>
    /// End date of transactions in the file
    /// </summary>
    public DateOnly? EndDate { get; init; }

    /// <summary>
    /// Total number of transactions
    /// </summary>
    public int TotalTransactionCount { get; init; }

    /// <summary>
    /// Number of unique accounts
    /// </summary>
    public int UniqueAccountCount { get; init; }

    /// <summary>
    /// Number of unique categories
    /// </summary>
    public int UniqueCategoryCount { get; init; }

    /// <summary>
    /// Number of unique payees
    /// </summary>
    public int UniquePayeeCount { get; init; }

    /// <summary>
    /// Breakdown of transaction count by type (will be mostly "General Journal" for QBO migration)
    /// </summary>
    public IReadOnlyDictionary<string, int> TransactionTypeBreakdown { get; init; } = new Dictionary<string, int>();

    /// <summary>
    /// List of accounts found in the file
    /// </summary>
    public IReadOnlyList<QboAccountInfo> Accounts { get; init; } = Array.Empty<QboAccountInfo>();

    /// <summary>
    /// List of categories/expense accounts found in the file
    /// </summary>
    public IReadOnlyList<QboCategoryInfo> Categories { get; init; } = Array.Empty<QboCategoryInfo>();

    /// <summary>
    /// List of payees found in the file
    /// </summary>
    public IReadOnlyList<QboPayeeInfo> Payees { get; init; } = Array.Empty<QboPayeeInfo>();

    /// <summary>
    /// Warning messages about data quality or unexpected entries
    /// </summary>
    public IReadOnlyList<string> Warnings { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Whether the file appears to be valid and parseable
    /// </summary>
    public bool IsValid { get; init; }

    /// <summary>
    /// Error message if validation failed
    /// </summary>
    public string? ErrorMessage { get; init; }
}
