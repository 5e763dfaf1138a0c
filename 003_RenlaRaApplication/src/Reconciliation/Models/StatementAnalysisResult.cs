/*
 * Collects the outcome of comparing a statement with the register: parsed lines, proposed matches,
 * leftover statement indices and register ids, missing-transaction suggestions and an explanation.
 * Success and ErrorMessage report failure.
 */
namespace RenlaRa.Application.Reconciliation.Models;

public class StatementAnalysisResult
{
    public List<ParsedStatementTransaction> ParsedTransactions { get; set; } = [];
    public List<TransactionMatch> Matches { get; set; } = [];
    public List<int> UnmatchedStatementIndices { get; set; } = [];
    public List<Guid> UnmatchedRegisterIds { get; set; } = [];
    public List<MissingTransactionSuggestion> MissingSuggestions { get; set; } = [];
    public string? DiscrepancyExplanation { get; set; }
    public bool Success { get; set; }
    public string? ErrorMessage { get; set; }

    /// <summary>
    /// Succeeds with every list empty, not null, so callers can iterate without checks.
    /// </summary>
    public static StatementAnalysisResult Empty() => new() { Success = true };
    /// <summary>
    /// Only Success and ErrorMessage are set; all lists stay empty.
    /// </summary>
    public static StatementAnalysisResult Failed(string error) => new() { Success = false, ErrorMessage = error };
}

public class TransactionMatch
{
    public int StatementIndex { get; set; }
    public Guid RegisterTransactionId { get; set; }
    public int ConfidencePercent { get; set; }
    public ParsedStatementTransaction StatementTransaction { get; set; } = null!;
    public List<string> MatchReasons { get; set; } = [];
}
