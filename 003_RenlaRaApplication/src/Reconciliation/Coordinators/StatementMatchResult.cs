/*
 * Holds the outcome of matching statement lines to recorded transactions. Ok fills both lists.
 * Failed sets only the error, so both lists stay empty and every count is zero.
 */
using RenlaRa.Application.Reconciliation.Models;
using RenlaRa.Domain.Reconciliation.ValueObjects;

namespace RenlaRa.Application.Reconciliation.Coordinators;

/// <summary>
/// Result of matching statement transactions to recorded transactions.
/// </summary>
public class StatementMatchResult
{
    public bool Success { get; set; }

    public string? ErrorMessage { get; set; }

    public IReadOnlyList<TransactionMatchResult> Matches { get; set; } =
        Array.Empty<TransactionMatchResult>();

    public IReadOnlyList<ParsedStatementTransaction> UnmatchedTransactions { get; set; } =
        Array.Empty<ParsedStatementTransaction>();

    public int MatchedCount => Matches.Count;

    public int UnmatchedCount => UnmatchedTransactions.Count;

    public int TotalCount => MatchedCount + UnmatchedCount;

    /// <summary>
    /// Integer division truncates: 2 matched out of 3 gives 66, and an empty result gives 0 instead
    /// of dividing by zero.
    /// </summary>
    public int MatchPercentage => TotalCount > 0 ? MatchedCount * 100 / TotalCount : 0;

    public static StatementMatchResult Ok(
        IReadOnlyList<TransactionMatchResult> matches,
        IReadOnlyList<ParsedStatementTransaction> unmatched) =>
        new() { Success = true, Matches = matches, UnmatchedTransactions = unmatched };

    public static StatementMatchResult Failed(string error) =>
        new() { Success = false, ErrorMessage = error };
}
