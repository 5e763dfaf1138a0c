namespace RenlaRa.Application.Reconciliation.Models;

/// <summary>
/// Represents a suggestion from AI for transactions missing from the register.
/// </summary>
/// <param name="SuggestedDescription">What the transaction likely is.</param>
/// <param name="EstimatedAmount">Estimated amount if found.</param>
/// <param name="SuggestedCategory">Suggested category for the transaction.</param>
/// <param name="Confidence">Confidence that this transaction should exist (0-100).</param>
/// <param name="Reasoning">Why this transaction is likely missing.</param>
/// <param name="SourceTransaction">The unmatched statement transaction this relates to.</param>
public record MissingTransactionSuggestion(
    string SuggestedDescription,
    decimal? EstimatedAmount,
    string? SuggestedCategory,
    decimal Confidence,
    string Reasoning,
    ParsedStatementTransaction? SourceTransaction);

// StatementAnalysisResult: the copy built is StatementAnalysisResult.cs.
