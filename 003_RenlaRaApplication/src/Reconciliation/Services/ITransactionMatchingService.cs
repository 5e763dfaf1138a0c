using RenlaRa.Application.Reconciliation.Models;
using RenlaRa.Application.Transactions.DTOs;
using RenlaRa.Domain.Reconciliation.ValueObjects;

namespace RenlaRa.Application.Reconciliation.Services;

/// <summary>
/// Service for matching statement transactions against register transactions.
/// </summary>
public interface ITransactionMatchingService
{
    /// <summary>
    /// Matches statement transactions with register transactions and returns
    /// match results categorized by confidence level.
    /// </summary>
    /// <param name="statementTransactions">Transactions parsed from bank statement.</param>
    /// <param name="registerTransactions">Transactions in the reconciliation register.</param>
    /// <returns>List of match results for analysis.</returns>
    IReadOnlyList<TransactionMatchResult> Match(
        IReadOnlyList<ParsedStatementTransaction> statementTransactions,
        IReadOnlyList<TransactionDto> registerTransactions);

    /// <summary>
    /// Matches statement transactions with register transactions using custom options.
    /// </summary>
    /// <param name="statementTransactions">Transactions parsed from bank statement.</param>
    /// <param name="registerTransactions">Transactions in the reconciliation register.</param>
    /// <param name="options">Matching options and thresholds.</param>
    /// <returns>List of match results for analysis.</returns>
    IReadOnlyList<TransactionMatchResult> Match(
        IReadOnlyList<ParsedStatementTransaction> statementTransactions,
        IReadOnlyList<TransactionDto> registerTransactions,
        TransactionMatchingOptions options);

    /// <summary>
    /// Calculates match score for a single statement-register transaction pair.
    /// </summary>
    /// <param name="statementTransaction">Statement transaction to evaluate.</param>
    /// <param name="registerTransaction">Register transaction to evaluate.</param>
    /// <returns>Detailed match score with breakdown.</returns>
    TransactionMatchScore CalculateScore(
        ParsedStatementTransaction statementTransaction,
        TransactionDto registerTransaction);

    /// <summary>
    /// Gets unmatched statement transactions from match results.
    /// </summary>
    /// <param name="statementTransactions">Original statement transactions.</param>
    /// <param name="matchResults">Match results.</param>
    /// <returns>Statement transactions that have no match in register.</returns>
    IReadOnlyList<ParsedStatementTransaction> GetUnmatched(
        IReadOnlyList<ParsedStatementTransaction> statementTransactions,
        IReadOnlyList<TransactionMatchResult> matchResults);
}
