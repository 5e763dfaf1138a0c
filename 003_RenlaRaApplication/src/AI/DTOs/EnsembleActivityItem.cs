namespace RenlaRa.Application.AI.DTOs;

/// <summary>
/// Display item for the activity panel — one per log line.
/// </summary>
public record EnsembleActivityItem
{
    /// <summary>
    /// Compared as exact, case-sensitive strings by the Is...Line properties below; any other
    /// value, or a different casing, matches none of them and the line gets no special display.
    /// </summary>
    public required string ActivityType { get; init; }     // GroupStart, ProviderVote, Consensus, Skipped, Error
    public required string PayeeName { get; init; }
    public int TransactionCount { get; init; }
    public string? ProviderName { get; init; }
    public string? CategoryPath { get; init; }
    public decimal Confidence { get; init; }
    public string? Reasoning { get; init; }
    /// <summary>
    /// Null for lines other than consensus decisions; then ConsensusLabel is empty.
    /// </summary>
    public ConsensusType? ConsensusType { get; init; }
    /// <summary>
    /// Set from the local clock when the item is built, not when it is shown, so TimeDisplay
    /// reflects emission time; callers may override it through init.
    /// </summary>
    public DateTime Timestamp { get; init; } = DateTime.Now;

    /// <summary>Formatted time for display: "08:42:35"</summary>
    public string TimeDisplay => Timestamp.ToString("HH:mm:ss");

    /// <summary>Whether this line represents a consensus decision (shown differently in UI).</summary>
    public bool IsConsensusLine => ActivityType == "Consensus";

    /// <summary>Whether this line represents a provider vote detail.</summary>
    public bool IsProviderVoteLine => ActivityType == "ProviderVote";

    /// <summary>Whether this is a group start header line.</summary>
    public bool IsGroupStartLine => ActivityType == "GroupStart";

    /// <summary>Whether this line is an error.</summary>
    public bool IsErrorLine => ActivityType == "Error";

    /// <summary>Whether this line was skipped (internal xfer, split, etc.).</summary>
    public bool IsSkippedLine => ActivityType == "Skipped";

    /// <summary>Short consensus label for compact display.</summary>
    public string ConsensusLabel => ConsensusType switch
    {
        DTOs.ConsensusType.Unanimous => "UNANIMOUS",
        DTOs.ConsensusType.Majority => "MAJORITY",
        DTOs.ConsensusType.WeightedWin => "WEIGHTED",
        DTOs.ConsensusType.NoConsensus => "CONFLICT",
        DTOs.ConsensusType.SessionInherited => "INHERITED",
        _ => ""
    };
}
