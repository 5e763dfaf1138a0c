namespace RenlaRa.Application.Import.DTOs;

/// <summary>
/// Granular result of duplicate detection for one candidate.
/// </summary>
public record DuplicateDetectionResult
{
    public required DuplicateCheckCandidate Candidate { get; init; }
    public required bool IsDuplicate { get; init; }
    /// <summary>
    /// Ranges from 0 for a non-duplicate to 100 for an exact import ID match.
    /// </summary>
    public required int ConfidencePercent { get; init; }
    public required DuplicateMatchType MatchType { get; init; }
    /// <summary>
    /// Null when no earlier transaction matched, as in NotDuplicate.
    /// </summary>
    public Guid? MatchedTransactionId { get; init; }
    public string? MatchReason { get; init; }

    /// <summary>
    /// True when a previous user decision exists for this duplicate key.
    /// </summary>
    public bool HasSavedResolution { get; init; }

    /// <summary>
    /// Type of previous user decision when <see cref="HasSavedResolution"/> is true.
    /// </summary>
    public string? SavedResolutionType { get; init; }

    /// <summary>
    /// Suggested import action from previous user decision (if any).
    /// True = import, False = skip, Null = no saved resolution.
    /// </summary>
    public bool? ShouldImportBasedOnResolution { get; init; }

    /// <summary>
    /// Leaves every saved-resolution field at its default, so ShouldImportBasedOnResolution stays
    /// null.
    /// </summary>
    public static DuplicateDetectionResult NotDuplicate(DuplicateCheckCandidate candidate)
        => new()
        {
            Candidate = candidate,
            IsDuplicate = false,
            ConfidencePercent = 0,
            MatchType = DuplicateMatchType.None
        };

    /// <summary>
    /// An identical import ID means the row was already imported, so confidence is fixed at 100
    /// with no fuzzy scoring.
    /// </summary>
    public static DuplicateDetectionResult ExactImportIdMatch(
        DuplicateCheckCandidate candidate,
        Guid matchedTransactionId)
        => new()
        {
            Candidate = candidate,
            IsDuplicate = true,
            ConfidencePercent = 100,
            MatchType = DuplicateMatchType.ExactImportId,
            MatchedTransactionId = matchedTransactionId,
            MatchReason = "Exact import ID (FITID) match - already imported"
        };
}
