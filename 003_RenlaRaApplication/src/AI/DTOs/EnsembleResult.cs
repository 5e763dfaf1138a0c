namespace RenlaRa.Application.AI.DTOs;

/// <summary>
/// Result of batch ensemble processing.
/// </summary>
public record EnsembleResult(
    IReadOnlyList<PayeeGroupResult> PayeeGroupResults,
    IReadOnlyList<AmazonMatchResult> AmazonResults,
    int TotalTransactions,
    int TotalPayeeGroups,
    int AmazonMatched,
    int ChangedByConsensus,
    int ConflictCount);
