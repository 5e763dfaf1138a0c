/*
 * Holds the outcome of checking one imported transaction against existing ones: whether it is a
 * duplicate, which transaction it matched, how sure the match is and how it was found. Each
 * factory fixes the match type and a default reason, and the constructor clamps confidence into 0
 * to 1. The derived flags then sort a duplicate into automatic skipping at 0.85 or above, or into
 * user review below that.
 */
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Import.ValueObjects;

public sealed record DuplicateDetectionResult : ValueObject
{
    /// <summary>
    /// Confidence at or above this counts as high confidence. Below 0.5, a duplicate also counts as
    /// low confidence.
    /// </summary>
    private const decimal HighConfidenceThreshold = 0.85m;
    private const decimal LowConfidenceThreshold = 0.5m;

    public bool IsDuplicate { get; }
    public Guid? MatchedTransactionId { get; }
    public decimal Confidence { get; }
    public string? Reason { get; }
    public DuplicateMatchType MatchType { get; }

    private DuplicateDetectionResult(
        bool isDuplicate,
        Guid? matchedTransactionId,
        decimal confidence,
        string? reason,
        DuplicateMatchType matchType)
    {
        IsDuplicate = isDuplicate;
        MatchedTransactionId = matchedTransactionId;
        // Clamping keeps every factory's value within 0 to 1, so a FuzzyMatch given 1.3 stores 1
        // and one given -0.2 stores 0.
        Confidence = Math.Clamp(confidence, 0m, 1m);
        Reason = reason;
        MatchType = matchType;
    }

    public static DuplicateDetectionResult NoDuplicate()
    {
        return new DuplicateDetectionResult(
            isDuplicate: false,
            matchedTransactionId: null,
            confidence: 0m,
            reason: null,
            matchType: DuplicateMatchType.None);
    }

    public static DuplicateDetectionResult ExactMatch(Guid matchedTransactionId, string? importId = null)
    {
        // Every duplicate factory rejects Guid.Empty, so only NoDuplicate carries a null matched
        // id.
        if (matchedTransactionId == Guid.Empty)
            throw new ArgumentException("Matched transaction ID cannot be empty.", nameof(matchedTransactionId));

        var reason = string.IsNullOrEmpty(importId)
            ? "Exact match on import ID"
            : $"Exact match on import ID: {importId}";

        return new DuplicateDetectionResult(
            isDuplicate: true,
            matchedTransactionId: matchedTransactionId,
            confidence: 1.0m,
            reason: reason,
            matchType: DuplicateMatchType.ExactImportId);
    }

    public static DuplicateDetectionResult FuzzyMatch(
        Guid matchedTransactionId,
        decimal confidence,
        string? reason = null)
    {
        if (matchedTransactionId == Guid.Empty)
            throw new ArgumentException("Matched transaction ID cannot be empty.", nameof(matchedTransactionId));

        return new DuplicateDetectionResult(
            isDuplicate: true,
            matchedTransactionId: matchedTransactionId,
            confidence: confidence,
            reason: reason ?? "Fuzzy match based on transaction details",
            matchType: DuplicateMatchType.FuzzyMatch);
    }

    /// <summary>
    /// The default of 0.7 sits below 0.85 and above 0.5. A date-and-amount match at the default
    /// therefore requires review without being low confidence.
    /// </summary>
    public static DuplicateDetectionResult DateAmountMatch(
        Guid matchedTransactionId,
        decimal confidence = 0.7m)
    {
        if (matchedTransactionId == Guid.Empty)
            throw new ArgumentException("Matched transaction ID cannot be empty.", nameof(matchedTransactionId));

        return new DuplicateDetectionResult(
            isDuplicate: true,
            matchedTransactionId: matchedTransactionId,
            confidence: confidence,
            reason: "Same date and amount as existing transaction",
            matchType: DuplicateMatchType.DateAmountMatch);
    }

    public static DuplicateDetectionResult PossibleDuplicate(
        Guid matchedTransactionId,
        decimal confidence,
        string? reason = null)
    {
        if (matchedTransactionId == Guid.Empty)
            throw new ArgumentException("Matched transaction ID cannot be empty.", nameof(matchedTransactionId));

        return new DuplicateDetectionResult(
            isDuplicate: true,
            matchedTransactionId: matchedTransactionId,
            confidence: confidence,
            reason: reason ?? "Possible duplicate (requires review)",
            matchType: DuplicateMatchType.PossibleMatch);
    }

    public bool IsHighConfidence => Confidence >= HighConfidenceThreshold;

    /// <summary>
    /// Both this check and the next one include IsDuplicate, so NoDuplicate, with confidence 0, is
    /// never low confidence and never needs review.
    /// </summary>
    public bool IsLowConfidence => IsDuplicate && Confidence < LowConfidenceThreshold;

    /// <summary>
    /// For any duplicate, exactly one of RequiresUserReview and ShouldAutoSkip is true. ExactMatch,
    /// at confidence 1, always auto-skips.
    /// </summary>
    public bool RequiresUserReview => IsDuplicate && !IsHighConfidence;

    public bool ShouldAutoSkip => IsDuplicate && IsHighConfidence;
}
