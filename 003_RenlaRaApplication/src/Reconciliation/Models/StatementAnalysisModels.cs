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

/// <summary>
/// Complete result of statement analysis including matches and suggestions.
/// </summary>
/// <param name="MatchedTransactions">Transactions that matched with their confidence.</param>
/// <param name="UnmatchedStatementTransactions">Statement transactions not found in register.</param>
/// <param name="MissingTransactionSuggestions">AI suggestions for missing transactions.</param>
/// <param name="DiscrepancyExplanation">AI explanation of balance discrepancy.</param>
/// <param name="AnalysisSummary">Human-readable summary of the analysis.</param>
/// <param name="StatementType">Type of statement analyzed (if determined).</param>
/// <param name="Warnings">Any warnings about the analysis.</param>
public record StatementAnalysisResult(
    List<TransactionMatch> MatchedTransactions,
    List<ParsedStatementTransaction> UnmatchedStatementTransactions,
    List<MissingTransactionSuggestion> MissingTransactionSuggestions,
    string? DiscrepancyExplanation,
    string AnalysisSummary,
    StatementType StatementType,
    List<string> Warnings);
