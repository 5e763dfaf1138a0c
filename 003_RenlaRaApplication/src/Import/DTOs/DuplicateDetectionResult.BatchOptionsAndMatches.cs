
namespace RenlaRa.Application.Import.DTOs;

/// <summary>
/// Result of duplicate detection for a batch of import transactions.
/// </summary>
public record DuplicateDetectionBatchResult
{
    /// <summary>
    /// Results for each import transaction.
    /// </summary>
    public required IReadOnlyList<DuplicateDetectionResult> Results { get; init; }

    /// <summary>
    /// Total number of duplicates found.
    /// </summary>
    public int DuplicateCount => Results.Count(r => r.IsDuplicate);

    /// <summary>
    /// Number of new (non-duplicate) transactions.
    /// </summary>
    public int NewCount => Results.Count(r => !r.IsDuplicate);

    /// <summary>
    /// Number of duplicates that should be imported per user resolutions.
    /// </summary>
    public int AllowedDuplicateCount => Results.Count(r => r.IsDuplicate && r.ShouldImportBasedOnResolution == true);

    /// <summary>
    /// Creates an empty result (no detection performed).
    /// </summary>
    public static DuplicateDetectionBatchResult Empty => new() { Results = [] };
}

/// <summary>
/// Options for configuring duplicate detection behavior.
/// </summary>
public record DuplicateDetectionOptions
{
    /// <summary>
    /// Minimum confidence score (0-100) to consider a match as a potential duplicate.
    /// </summary>
    public int MinConfidencePercent { get; init; } = 70;

    /// <summary>
    /// Maximum date difference in days to consider for potential matches.
    /// </summary>
    public int DateToleranceDays { get; init; } = 3;

    /// <summary>
    /// Maximum amount difference (as percentage) to consider for potential matches.
    /// E.g., 0.01 = 1% tolerance.
    /// </summary>
    public decimal AmountTolerance { get; init; } = 0.01m;

    /// <summary>
    /// Whether to check for payee name similarity (fuzzy matching).
    /// </summary>
    public bool EnableFuzzyPayeeMatching { get; init; } = true;

    /// <summary>
    /// Whether to apply saved duplicate resolutions as automatic rules.
    /// When true, transactions matching saved resolution patterns are automatically
    /// marked as "not duplicate" without user review.
    /// </summary>
    public bool ApplySavedResolutions { get; init; } = true;

    /// <summary>
    /// Whether to check against manually entered transactions (IsManual = true).
    /// </summary>
    public bool EnableManualTransactionMatching { get; init; } = true;

    /// <summary>
    /// Whether to check for matching check numbers when both have checks.
    /// </summary>
    public bool EnableCheckNumberMatching { get; init; } = true;

    /// <summary>
    /// Default options.
    /// </summary>
    public static DuplicateDetectionOptions Default => new();
}

/// <summary>
/// Information about a potential duplicate match for UI display.
/// </summary>
public record PotentialMatch
{
    /// <summary>
    /// The transaction ID being matched.
    /// </summary>
    public required Guid TransactionId { get; init; }

    /// <summary>
    /// Date of the matched transaction.
    /// </summary>
    public required DateOnly Date { get; init; }

    /// <summary>
    /// Amount of the matched transaction.
    /// </summary>
    public required decimal Amount { get; init; }

    /// <summary>
    /// Payee name of the matched transaction.
    /// </summary>
    public required string PayeeName { get; init; }

    /// <summary>
    /// Confidence score (0-100) for this match.
    /// </summary>
    public required int ConfidencePercent { get; init; }

    /// <summary>
    /// Type of match this represents.
    /// </summary>
    public required DuplicateMatchType MatchType { get; init; }

    /// <summary>
    /// Reasons for the match (for debugging/transparency).
    /// </summary>
    public IReadOnlyList<string> MatchReasons { get; init; } = [];

    /// <summary>
    /// Whether this transaction is manually entered.
    /// </summary>
    public bool IsManuallyEntered { get; init; }
}
