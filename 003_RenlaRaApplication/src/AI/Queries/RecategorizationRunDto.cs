namespace RenlaRa.Application.AI.Queries;

/// <summary>
/// DTO for recategorization run history.
/// </summary>
public record RecategorizationRunDto
{
    /// <summary>
    /// Unique identifier for the recategorization run.
    /// </summary>
    public Guid Id { get; init; }

    /// <summary>
    /// When the recategorization run started.
    /// </summary>
    public DateTime StartedAt { get; init; }

    /// <summary>
    /// When the recategorization run completed (null if still running).
    /// </summary>
    public DateTime? CompletedAt { get; init; }

    /// <summary>
    /// Total number of transactions processed.
    /// </summary>
    public int TotalTransactions { get; init; }

    /// <summary>
    /// Number of transactions that were changed.
    /// </summary>
    public int ChangedCount { get; init; }

    /// <summary>
    /// Number of transactions matched with Amazon orders.
    /// </summary>
    public int AmazonMatchedCount { get; init; }

    /// <summary>
    /// Number of conflicts detected between providers.
    /// </summary>
    public int ConflictCount { get; init; }

    /// <summary>
    /// Comma-separated list of providers used in this run.
    /// </summary>
    public string ProvidersUsed { get; init; } = string.Empty;

    /// <summary>
    /// Whether this run has been reverted.
    /// </summary>
    public bool IsReverted { get; init; }

    /// <summary>
    /// When the run was reverted (null if not reverted).
    /// </summary>
    public DateTime? RevertedAt { get; init; }

    /// <summary>
    /// Whether the run can be reverted (not already reverted).
    /// </summary>
    public bool CanRevert { get; init; }
}
