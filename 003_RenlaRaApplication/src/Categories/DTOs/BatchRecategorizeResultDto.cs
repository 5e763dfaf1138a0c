namespace RenlaRa.Application.Categories.DTOs;

/// <summary>
/// Outcome of one batch move, with a count for each result kind and an error list that is empty
/// rather than null.
/// </summary>
public record BatchRecategorizeResultDto
{
    public int SuccessCount { get; init; }
    public int FailureCount { get; init; }
    public int SkippedCount { get; init; }
    public IReadOnlyList<string> Errors { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Category ids keyed by transaction id. Empty by default.
    /// </summary>
    public IReadOnlyDictionary<Guid, Guid> UndoSnapshot { get; init; } =
        new Dictionary<Guid, Guid>();
}
