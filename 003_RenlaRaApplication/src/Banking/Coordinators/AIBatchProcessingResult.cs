namespace RenlaRa.Application.Banking.Coordinators;

/// <summary>
/// Result of batch categorization processing.
/// </summary>
public record AIBatchProcessingResult
{
    /// <summary>
    /// Number of transactions processed.
    /// </summary>
    public int ProcessedCount { get; init; }

    /// <summary>
    /// Number of transactions successfully categorized.
    /// </summary>
    public int CategorizedCount { get; init; }

    /// <summary>
    /// Number of transactions with low confidence.
    /// </summary>
    public int LowConfidenceCount { get; init; }

    /// <summary>
    /// Number of transactions that failed.
    /// </summary>
    public int ErrorCount { get; init; }

    /// <summary>
    /// Error messages from failed transactions.
    /// </summary>
    public IReadOnlyList<string> Errors { get; init; } = [];
}
