namespace RenlaRa.Application.AI.Services.NaturalLanguageQuery;

/// <summary>
/// Stores context from the last natural language query for follow-up support.
/// </summary>
public record QueryContext
{
    public string LastQuery { get; init; } = string.Empty;
    public string? LastSql { get; init; }
    public string[]? LastColumns { get; init; }
    public int LastRowCount { get; init; }
    public string? DateRangeUsed { get; init; }
    public string? TableQueried { get; init; }
    public string? FilterUsed { get; init; }
    public DateTime CreatedAt { get; init; } = DateTime.UtcNow;

    /// <summary>
    /// Returns true if this context is stale (older than 5 minutes)
    /// </summary>
    public bool IsStale => DateTime.UtcNow - CreatedAt > TimeSpan.FromMinutes(5);
}
