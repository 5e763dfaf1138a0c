namespace RenlaRa.Application.Import.Matching;

/// <summary>
/// A candidate transaction extracted from a parsed bank statement.
/// </summary>
public record MatchCandidate
{
    /// <summary>
    /// Required string identifier, unlike the Guid Id on ExistingTransaction; the two are never
    /// compared directly.
    /// </summary>
    public required string CandidateId { get; init; }
    public Guid AccountId { get; init; }
    public required DateOnly Date { get; init; }
    /// <summary>
    /// Amount is a decimal, so comparing within AmountTolerance (default 0.01) is exact: 10.00
    /// against 10.01 is a difference of exactly 0.01.
    /// </summary>
    public required decimal Amount { get; init; }
    public required string PayeeName { get; init; }
    /// <summary>
    /// ImportId, CheckNumber, ExternalTransactionId and Memo may all be null, so any comparison
    /// must handle a null on either side.
    /// </summary>
    public string? ImportId { get; init; }
    public string? CheckNumber { get; init; }
    public string? Memo { get; init; }
    public string? Source { get; init; }
    public string? ExternalTransactionId { get; init; }
    public bool IsTransfer { get; init; }
}

/// <summary>
/// An existing unreconciled transaction in the database that a candidate may match.
/// </summary>
public record ExistingTransaction
{
    public required Guid Id { get; init; }
    public Guid AccountId { get; init; }
    public required DateOnly Date { get; init; }
    public required decimal Amount { get; init; }
    /// <summary>
    /// Both the original and the display payee name are required, giving a matcher two strings to
    /// compare with a candidate's single PayeeName.
    /// </summary>
    public required string PayeeOriginalName { get; init; }
    public required string PayeeDisplayName { get; init; }
    public string? ImportId { get; init; }
    public string? CheckNumber { get; init; }
    public string? Memo { get; init; }
    public Guid? CategoryId { get; init; }
    public string? ExternalTransactionId { get; init; }
    public bool IsTransfer { get; init; }
    /// <summary>
    /// Shown here only as a flag; nothing in these records acts on it.
    /// </summary>
    public bool IsLinkedToInvoicePayment { get; init; }
}

/// <summary>
/// Configuration options for the matching algorithm.
/// </summary>
public record MatchingOptions
{
    /// <summary>
    /// Maximum number of days difference allowed between date candidates.
    /// </summary>
    public int DateToleranceDays { get; init; } = 7;

    /// <summary>
    /// Maximum amount difference allowed.
    /// </summary>
    public decimal AmountTolerance { get; init; } = 0.01m;

    /// <summary>
    /// Minimum confidence score percentage (0-100) required to consider a result.
    /// </summary>
    public int MinConfidencePercent { get; init; } = 70;

    /// <summary>
    /// Payee prefix length used for comparisons when exact match is not found.
    /// </summary>
    public int PayeePrefixLength { get; init; } = 6;

    /// <summary>
    /// Whether to attempt check number matching.
    /// </summary>
    public bool EnableCheckNumberMatching { get; init; } = true;

    /// <summary>
    /// Whether to attempt fuzzy payee matching (e.g., CONTAINS).
    /// </summary>
    public bool EnableFuzzyPayeeMatching { get; init; } = true;

    /// <summary>
    /// Confidence score threshold to automatically link without user intervention.
    /// </summary>
    public int AutoLinkConfidenceThreshold { get; init; } = 85;

    /// <summary>
    /// The start date of the bank statement period to evaluate.
    /// </summary>
    public DateOnly? StatementStartDate { get; init; }

    /// <summary>
    /// The end date of the bank statement period to evaluate.
    /// </summary>
    public DateOnly? StatementEndDate { get; init; }

    /// <summary>
    /// Number of distinct external transaction IDs that must appear on a single day
    /// to classify that day as a recurring/subscription billing day.
    /// </summary>
    public int DistinctExtIdsRecurringDayThreshold { get; init; } = 3;

    /// <summary>
    /// Each access builds a new instance, so callers never share state through it; with-expressions
    /// derive variants without touching the defaults.
    /// </summary>
    public static MatchingOptions Default => new();
}
