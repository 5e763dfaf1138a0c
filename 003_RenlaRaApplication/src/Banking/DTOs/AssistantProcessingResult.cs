using RenlaRa.Application.Transactions.DTOs;

namespace RenlaRa.Application.Banking.DTOs;

/// <summary>
/// Outcome of one automatic categorisation pass over imported transactions. The counts are set
/// independently of the two lists, so nothing here keeps NeedingDecision equal to
/// DecisionQueue.Count.
/// </summary>
public record AssistantProcessingResult
{
    public int TotalProcessed { get; init; }
    /// <summary>
    /// Transactions matched by a categorisation rule, as distinct from HistoryMatched, which counts
    /// matches drawn from earlier categorised transactions.
    /// </summary>
    public int RuleMatched { get; init; }
    public int HistoryMatched { get; init; }
    public int NeedingDecision { get; init; }

    /// <summary>
    /// Transactions that could not be determined automatically and require user decisions.
    /// </summary>
    public IReadOnlyList<DecisionItem> DecisionQueue { get; init; } = [];

    /// <summary>
    /// Transactions that received an automatic match.
    /// </summary>
    public IReadOnlyList<AutoAppliedItem> AutoApplied { get; init; } = [];
}

/// <summary>
/// A transaction that was automatically matched and applied without user input.
/// </summary>
public record AutoAppliedItem
{
    public Guid TransactionId { get; init; }
    public Guid CategoryId { get; init; }

    /// <summary>Full category path of the applied category.</summary>
    public string CategoryPath { get; init; } = string.Empty;

    /// <summary>Which engine layer produced the match.</summary>
    public SuggestionSource Source { get; init; }

    /// <summary>Name of the rule that triggered the match, if any.</summary>
    public string? MatchedRuleName { get; init; }
}

/// <summary>
/// A transaction left for the user to categorise, with the candidates found for it.
/// </summary>
public record DecisionItem
{
    public required TransactionDto Transaction { get; init; }
    public IReadOnlyList<SimilarPayeeMatch> SimilarMatches { get; init; } = [];
    /// <summary>
    /// Null when no suggestion could be produced; SimilarMatches then may still hold candidates.
    /// </summary>
    public TransactionSuggestion? BestSuggestion { get; init; }

    /// <summary>
    /// The original bank-provided description of the transaction, or null if unknown.
    /// </summary>
    public string? BankDescription { get; init; }
}
