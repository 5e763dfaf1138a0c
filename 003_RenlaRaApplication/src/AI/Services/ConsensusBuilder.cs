namespace RenlaRa.Application.AI.Services;

using RenlaRa.Application.AI.DTOs;

/// <summary>
/// Provider weights for weighted consensus calculation.
/// Rules Engine is highest weight (deterministic, learned from patterns).
/// LLMs are equal weight (high quality).
/// XGBoost is lower weight (bootstrap phase).
/// Keyword Matching is lowest weight (weakest signal).
/// Historical Lookup is high weight (learned from previous user choices).
/// </summary>
public class ConsensusBuilder : IConsensusBuilder
{
    /// <summary>
    /// Lookups ignore case; a name missing here gets 0.7 from GetProviderWeight, and "Challenge" at
    /// 1.1 outweighs every other entry.
    /// </summary>
    private static readonly Dictionary<string, decimal> ProviderWeights = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Google Gemini"] = 1.0m,
        ["OpenAI ChatGPT"] = 1.0m,
        ["Anthropic Claude"] = 1.0m,
        ["Local LLama"] = 0.8m,
        ["XGBoost Classifier"] = 0.6m,
        ["Historical Lookup"] = 0.9m,
        ["Rules Engine"] = 0.95m,
        ["Keyword Matching"] = 0.5m,
        ["SessionInherit"] = 0.95m,
        ["Challenge"] = 1.1m
    };

    /// <summary>
    /// Builds consensus from provider votes using a hierarchical algorithm:
    /// 1. Unanimous (100% agreement) → ConsensusType.Unanimous
    /// 2. Strict majority (>50%) → ConsensusType.Majority
    /// 3. Weighted win (top provider dominates) → ConsensusType.WeightedWin
    /// 4. No consensus → ConsensusType.NoConsensus
    /// </summary>
    /// <param name="votes">List of provider votes.</param>
    /// <returns>Tuple of (ConsensusType, CategoryId, CategoryPath, AvgConfidence).</returns>
    public (ConsensusType, Guid?, string?, decimal) BuildConsensus(IReadOnlyList<ProviderVote> votes)
    {
        // Edge case: no votes at all
        if (votes.Count == 0)
        {
            return (ConsensusType.NoConsensus, null, null, 0m);
        }

        // Filter to votes with valid categories and confidence
        var validVotes = votes.Where(v => v.CategoryId.HasValue && v.Confidence > 0).ToList();

        // Edge case: no valid votes after filtering
        if (validVotes.Count == 0)
        {
            // Votes with no category or zero/negative confidence are dropped before counting, so
            // they neither break ties nor lower the majority threshold.
            return (ConsensusType.NoConsensus, null, null, 0m);
        }

        // Edge case: only 1 provider → unanimous by default
        if (validVotes.Count == 1)
        {
            var vote = validVotes[0];
            // A single valid vote keeps its own confidence unweighted rather than passing through
            // the weighted average.
            return (ConsensusType.Unanimous, vote.CategoryId, vote.CategoryPath, vote.Confidence);
        }

        // Group votes by CategoryId and compute tallies
        var categoryGroups = validVotes
            .GroupBy(v => v.CategoryId!.Value)
            .OrderByDescending(g => g.Count())
            .ThenByDescending(g => g.Max(x => x.Confidence))
            .ToList();

        // Groups are ordered by vote count, then by their highest confidence, so equal-count ties
        // go to the more confident group.
        var topGroup = categoryGroups[0];
        var topCategoryId = topGroup.Key;
        var topCount = topGroup.Count();
        var totalProviders = validVotes.Count;

        // 1. Check for unanimous agreement (all providers agree)
        if (topCount == totalProviders)
        {
            // For unanimity the confidence averages over all valid votes, which here are exactly
            // the top group.
            var weightedConfidence = WeightAdjustedConfidence(validVotes);
            // Use highest confidence vote from the group
            var bestVote = topGroup.OrderByDescending(v => v.Confidence).First();
            return (ConsensusType.Unanimous, topCategoryId, bestVote.CategoryPath, weightedConfidence);
        }

        // 2. Check for strict majority (>50%)
        if (topCount > totalProviders / 2.0)
        {
            // A strict majority needs more than half: 2 of 3 qualifies, 2 of 4 does not.
            var weightedConfidence = WeightAdjustedConfidence(topGroup.ToList());
            var bestVote = topGroup.OrderByDescending(v => v.Confidence).First();
            return (ConsensusType.Majority, topCategoryId, bestVote.CategoryPath, weightedConfidence);
        }

        // Compute weighted scores for all categories
        var categoryScores = categoryGroups.Select(group =>
        {
            var groupVotes = group.ToList();
            // Score is the sum of confidence times provider weight, so more votes raise it, while
            // the reported confidence below stays an average.
            var weightedScore = groupVotes.Sum(v => v.Confidence * GetProviderWeight(v.ProviderName));
            var avgConfidence = WeightAdjustedConfidence(groupVotes);
            var bestVote = groupVotes.OrderByDescending(v => v.Confidence).First();
            return new
            {
                CategoryId = group.Key,
                CategoryPath = bestVote.CategoryPath,
                WeightedScore = weightedScore,
                AvgConfidence = avgConfidence
            };
        }).OrderByDescending(x => x.WeightedScore).ToList();

        // Reordered by weighted score, so the top entry here can differ from the top-count group
        // used above.
        var topScore = categoryScores[0];
        var secondScore = categoryScores.Count > 1 ? categoryScores[1] : null;

        // 3. Check for weighted win (top provider dominates)
        if (secondScore == null || topScore.WeightedScore >= secondScore.WeightedScore * 1.5m)
        {
            // The leader must reach 1.5 times the runner-up; 0.9 against 0.6 wins, 0.9 against
            // 0.61 does not.
            return (ConsensusType.WeightedWin, topScore.CategoryId, topScore.CategoryPath, topScore.AvgConfidence);
        }

        // 4. No consensus
        return (ConsensusType.NoConsensus, topScore.CategoryId, topScore.CategoryPath, topScore.AvgConfidence);
    }

    /// <summary>
    /// Gets the weight for a provider. Defaults to 0.7 for unknown providers.
    /// </summary>
    internal static decimal GetProviderWeight(string providerName)
    {
        return ProviderWeights.TryGetValue(providerName, out var weight) ? weight : 0.7m;
    }

    /// <summary>
    /// Computes weight-adjusted confidence: weighted average of confidences.
    /// </summary>
    private static decimal WeightAdjustedConfidence(IReadOnlyList<ProviderVote> votes)
    {
        var totalWeight = votes.Sum(v => GetProviderWeight(v.ProviderName));
        if (totalWeight <= 0)
        {
            // Falls back to a plain mean if weights sum to zero or less, avoiding division by
            // zero; every weight shown is positive.
            return votes.Average(v => v.Confidence);
        }

        return votes.Sum(v => v.Confidence * GetProviderWeight(v.ProviderName)) / totalWeight;
    }
}
