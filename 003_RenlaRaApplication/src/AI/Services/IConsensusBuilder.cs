using RenlaRa.Application.AI.DTOs;

namespace RenlaRa.Application.AI.Services;

/// <summary>
/// Builds consensus categorization from multiple provider votes using weighted voting logic.
/// Implements consensus strategy: unanimous, majority, weighted-win, or no-consensus.
/// </summary>
public interface IConsensusBuilder
{
    /// <summary>
    /// Builds consensus from provider votes.
    /// Returns (consensusType, winningCategoryId, reasoning, confidence).
    /// </summary>
    (ConsensusType consensusType, Guid? winningCategoryId, string reasoning, decimal confidence)
        BuildConsensus(IReadOnlyList<ProviderVote> votes);
}
