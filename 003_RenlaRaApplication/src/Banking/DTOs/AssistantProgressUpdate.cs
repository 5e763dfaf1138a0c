namespace RenlaRa.Application.Banking.DTOs;

/// <summary>
/// A progress notification emitted while the categorization assistant runs.
/// </summary>
public record AssistantProgressUpdate
{
    /// <summary>
    /// Current runs up to Total, so Current divided by Total gives fraction done, e.g. 3 of 12 is
    /// 25%.
    /// </summary>
    public int Current { get; init; }
    public int Total { get; init; }
    public string CurrentPayee { get; init; } = string.Empty;
    public string CurrentStep { get; init; } = string.Empty;
    /// <summary>
    /// These counts are split by how each transaction was resolved.
    /// </summary>
    public int RuleMatchCount { get; init; }
    public int HistoryMatchCount { get; init; }
    public int NeedingDecisionCount { get; init; }
}
