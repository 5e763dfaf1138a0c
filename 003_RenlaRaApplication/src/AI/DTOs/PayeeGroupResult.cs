namespace RenlaRa.Application.AI.DTOs;

/// <summary>
/// The result of AI categorisation for one group of transactions sharing the same payee.
/// </summary>
public record PayeeGroupResult
{
    public required string NormalizedPayee { get; init; }
    public required string DisplayPayee { get; init; }
    public int TransactionCount { get; init; }

    // Consensus output
    public required IReadOnlyList<ProviderVote> Votes { get; init; }
    public Guid? ConsensusCategoryId { get; init; }
    public string? ConsensusCategoryPath { get; init; }
    public decimal ConsensusConfidence { get; init; }
    public ConsensusType ConsensusType { get; init; }

    // Current state (for re-categorise)
    public Guid? PreviousCategoryId { get; init; }
    public string? PreviousCategoryPath { get; init; }
    /// <summary>
    /// Compares against the effective category, so a user override that matches the previous
    /// category counts as unchanged, and clearing both makes it unchanged too.
    /// </summary>
    public bool IsChanged => EffectiveCategoryId != PreviousCategoryId;
    /// <summary>
    /// Only the consensus outcome drives review; a user override set later does not clear this
    /// flag.
    /// </summary>
    public bool NeedsUserReview => ConsensusType == ConsensusType.NoConsensus;

    // Representative transaction
    public required IReadOnlyList<Guid> TransactionIds { get; init; }
    public decimal RepresentativeAmount { get; init; }
    public string? RepresentativeMemo { get; init; }
    public bool WasSkipped { get; init; }

    /// <summary>
    /// When this group had no representative transaction of its own (every
    /// member was a duplicate the user chose to skip), its effective category
    /// was borrowed from another group that shares this payee's normalized
    /// name. Holds that other group's display payee so the review UI can
    /// explain the suggestion; null for a group that was (or could have been)
    /// categorized directly.
    /// </summary>
    public string? InheritedFromPayee { get; init; }
    /// <summary>
    /// Any non-null value counts, including an empty string.
    /// </summary>
    public bool WasInherited => InheritedFromPayee is not null;

    // Adversarial challenge (populated when a second pass ran)
    public bool WasChallenged { get; init; }
    public bool ChallengeResolved { get; init; }

    // User state (mutable — UI sets these)
    public bool IsIncluded { get; set; } = true;
    public Guid? UserOverrideCategoryId { get; set; }
    public bool MarkedAsTransfer { get; set; }

    /// <summary>
    /// Authoritative category: the user's override first, else the
    /// consensus category.
    /// </summary>
    public Guid? EffectiveCategoryId => UserOverrideCategoryId ?? ConsensusCategoryId;

    /// <summary>
    /// The single non-abstain vote with the highest confidence, or null when
    /// every provider abstained or produced no category. Used to offer a
    /// suggestion the user can accept when consensus was not reached.
    /// </summary>
    public ProviderVote? BestActionableVote => Votes
        .Where(v => v.CategoryId is not null)
        .OrderByDescending(v => v.Confidence)
        .FirstOrDefault();

    /// <summary>
    /// A category to pre-set: the consensus category when there is one,
    /// else the single best individual vote.
    /// </summary>
    public Guid? SuggestedCategoryId => ConsensusCategoryId ?? BestActionableVote?.CategoryId;
    public string? SuggestedCategoryPath => ConsensusCategoryPath ?? BestActionableVote?.CategoryPath;
    /// <summary>
    /// Tied to the consensus category, not its path, so a consensus without a category id falls
    /// back to the best vote's confidence, and to zero when no vote has a category.
    /// </summary>
    public decimal SuggestedConfidence => ConsensusCategoryId is not null
        ? ConsensusConfidence
        : BestActionableVote?.Confidence ?? 0m;
    /// <summary>
    /// False only when there is no consensus category and every vote lacks a category id.
    /// </summary>
    public bool HasActionableSuggestion => SuggestedCategoryId is not null;
}
