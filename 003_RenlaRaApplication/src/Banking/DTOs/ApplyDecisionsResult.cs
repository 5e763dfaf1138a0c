namespace RenlaRa.Application.Banking.DTOs;

/// <summary>Outcome of persisting a batch of <see cref="UserDecision"/> records.</summary>
public record ApplyDecisionsResult
{
    /// <summary>
    /// Counts only transactions that received a category, not those routed to AI or skipped.
    /// </summary>
    public int CategorizedCount { get; init; }                    // how many existing transactions were categorized
    public int PatternsSaved { get; init; }                       // how many new PayeeCategoryRules were persisted
    /// <summary>
    /// Defaults to empty arrays so callers can enumerate without null checks.
    /// </summary>
    public IReadOnlyList<Guid> ForAIProcessing { get; init; } = Array.Empty<Guid>();  // transaction IDs to run through the AI categorization pipeline
    public IReadOnlyList<Guid> Skipped { get; init; } = Array.Empty<Guid>();           // transaction IDs the user deferred/skipped
    /// <summary>
    /// One message per failed decision; a non-empty list can coexist with nonzero counts.
    /// </summary>
    public IReadOnlyList<string> Errors { get; init; } = Array.Empty<string>();
}
