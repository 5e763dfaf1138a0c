using RenlaRa.Domain.Common;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Domain.Categorization.ValueObjects;

/// <summary>
/// Value object tracking the progress of a categorization session.
/// Immutable - use With* methods to create updated copies.
/// </summary>
public sealed record CategorizationProgress : ValueObject
{
    /// <summary>
    /// Total number of transactions to categorize.
    /// </summary>
    public int TotalTransactions { get; init; }

    /// <summary>
    /// Number of transactions processed so far.
    /// </summary>
    public int ProcessedCount { get; init; }

    /// <summary>
    /// Number of transactions matched by rules (Tier 1).
    /// </summary>
    public int RuleMatchedCount { get; init; }

    /// <summary>
    /// Number of transactions matched by history (Tier 2).
    /// </summary>
    public int HistoryMatchedCount { get; init; }

    /// <summary>
    /// Number of transactions requiring user decision (Tier 4).
    /// </summary>
    public int UserDecisionCount { get; init; }

    /// <summary>
    /// Number of AI requests made.
    /// </summary>
    public int AIRequestedCount { get; init; }

    /// <summary>
    /// Number of transactions skipped by user.
    /// </summary>
    public int SkippedCount { get; init; }

    /// <summary>
    /// Number of patterns saved during this session.
    /// </summary>
    public int PatternsSavedCount { get; init; }

    /// <summary>
    /// Number of Amazon matches created during this session.
    /// </summary>
    public int AmazonMatchesCreated { get; init; }

    /// <summary>
    /// Number of splits generated from Amazon matches.
    /// </summary>
    public int AmazonSplitsGenerated { get; init; }

    /// <summary>
    /// Number of transactions auto-matched to Amazon orders (high confidence).
    /// </summary>
    public int AmazonAutoMatchedCount { get; init; }

    /// <summary>
    /// Number of transactions that could not be matched to any Amazon order.
    /// </summary>
    public int AmazonUnmatchedCount { get; init; }

    /// <summary>
    /// Creates a new empty progress tracker.
    /// </summary>
    public static CategorizationProgress StartNew(int totalTransactions)
    {
        // Zero is allowed; such a session reports 0 percent yet is already complete.
        Guard.Against(totalTransactions < 0, "Total transactions cannot be negative");

        return new CategorizationProgress
        {
            TotalTransactions = totalTransactions
        };
    }

    /// <summary>
    /// Number of transactions automatically categorized (Tier 1 + Tier 2).
    /// </summary>
    public int TotalAutoMatched => RuleMatchedCount + HistoryMatchedCount;

    /// <summary>
    /// Total transactions that have been categorized (auto + manual).
    /// </summary>
    public int TotalCategorized => TotalAutoMatched + UserDecisionCount;

    /// <summary>
    /// Progress percentage (0-100).
    /// </summary>
    public decimal ProgressPercentage => TotalTransactions > 0
        ? (decimal)ProcessedCount / TotalTransactions * 100
        : 0m;

    /// <summary>
    /// True if any transactions required AI assistance.
    /// </summary>
    public bool HasAIRequests => AIRequestedCount > 0;

    /// <summary>
    /// True if any transactions were skipped.
    /// </summary>
    public bool HasSkipped => SkippedCount > 0;

    /// <summary>
    /// True if any patterns were saved.
    /// </summary>
    public bool HasPatternsSaved => PatternsSavedCount > 0;

    /// <summary>
    /// True if any Amazon matches were created.
    /// </summary>
    public bool HasAmazonStats => AmazonMatchesCreated > 0;

    /// <summary>
    /// True if any transactions were auto-matched to Amazon orders.
    /// </summary>
    public bool HasAmazonAutoMatches => AmazonAutoMatchedCount > 0;

    /// <summary>
    /// True if any transactions could not be matched to Amazon orders.
    /// </summary>
    public bool HasAmazonUnmatched => AmazonUnmatchedCount > 0;

    /// <summary>
    /// True if all transactions have been processed.
    /// </summary>
    public bool IsComplete => ProcessedCount >= TotalTransactions;

    /// <summary>
    /// Creates an updated copy with rule match recorded.
    /// </summary>
    public CategorizationProgress WithRuleMatch() => this with
    {
        RuleMatchedCount = RuleMatchedCount + 1,
        ProcessedCount = ProcessedCount + 1,
    };

    /// <summary>
    /// Creates an updated copy with history match recorded.
    /// </summary>
    public CategorizationProgress WithHistoryMatch() => this with
    {
        HistoryMatchedCount = HistoryMatchedCount + 1,
        ProcessedCount = ProcessedCount + 1,
    };

    /// <summary>
    /// Creates an updated copy with user decision recorded.
    /// </summary>
    public CategorizationProgress WithUserDecision() => this with
    {
        UserDecisionCount = UserDecisionCount + 1,
        ProcessedCount = ProcessedCount + 1,
    };

    /// <summary>
    /// Creates an updated copy with AI request recorded.
    /// Does not increment processed count - that happens with the actual decision.
    /// </summary>
    public CategorizationProgress WithAIRequest() => this with
    {
        AIRequestedCount = AIRequestedCount + 1
    };

    /// <summary>
    /// Creates an updated copy with skip recorded.
    /// </summary>
    public CategorizationProgress WithSkipped() => this with
    {
        SkippedCount = SkippedCount + 1,
        ProcessedCount = ProcessedCount + 1,
    };

    /// <summary>
    /// Creates an updated copy with pattern saved recorded.
    /// </summary>
    public CategorizationProgress WithPatternSaved() => this with
    {
        PatternsSavedCount = PatternsSavedCount + 1
    };

    /// <summary>
    /// Creates an updated copy with Amazon match recorded.
    /// </summary>
    /// <param name="splitsGenerated">Number of splits generated from this match.</param>
    /// <param name="wasAutoMatched">Whether this was an automatic match (vs user selection).</param>
    public CategorizationProgress WithAmazonMatch(int splitsGenerated, bool wasAutoMatched) => this with
    {
        AmazonMatchesCreated = AmazonMatchesCreated + 1,
        AmazonSplitsGenerated = AmazonSplitsGenerated + splitsGenerated,
        ProcessedCount = ProcessedCount + 1,
        AmazonAutoMatchedCount = wasAutoMatched ? AmazonAutoMatchedCount + 1 : AmazonAutoMatchedCount
    };

    /// <summary>
    /// Creates an updated copy with Amazon unmatched recorded.
    /// </summary>
    public CategorizationProgress WithAmazonUnmatched() => this with
    {
        AmazonUnmatchedCount = AmazonUnmatchedCount + 1
    };

    /// <summary>
    /// Creates an updated copy with additional transactions added to the total.
    /// Used when Amazon matching generates new split transactions.
    /// </summary>
    public CategorizationProgress WithAdditionalTransactions(int count) => this with
    {
        TotalTransactions = TotalTransactions + count
    };
}
