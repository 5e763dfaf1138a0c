namespace RenlaRa.Application.Payees.DTOs;

/// <summary>
/// A cluster of payees that the detector believes describe the same real-world entity.
/// </summary>
public record PayeeDuplicateGroupDto
{
    public int GroupIndex { get; init; }

    /// <summary>Aggregate confidence for the cluster.</summary>
    public double Confidence { get; init; }
    /// <summary>
    /// Which matching method produced this cluster.
    /// </summary>
    public MatchAlgorithm MatchAlgorithm { get; init; }
    /// <summary>
    /// Defaults to an empty list, so consumers never see null items.
    /// </summary>
    public IReadOnlyList<PayeeDuplicateItemDto> Items { get; init; } = Array.Empty<PayeeDuplicateItemDto>();
}

/// <summary>Result of a payee merge operation. Counters reflect what changed.</summary>
public record MergePayeesResultDto
{
    public bool Success { get; init; }
    public int TransactionsReassigned { get; init; }
    /// <summary>
    /// Transactions left with their current payee during the merge.
    /// </summary>
    public int TransactionsSkipped { get; init; }
    public int PatternsTransferred { get; init; }
    public int PayeesHidden { get; init; }
    public string? Message { get; init; }
}
