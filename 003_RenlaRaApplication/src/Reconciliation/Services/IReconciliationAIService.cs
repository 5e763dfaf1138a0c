using RenlaRa.Application.Reconciliation.Models;
using RenlaRa.Application.Transactions.DTOs;

namespace RenlaRa.Application.Reconciliation.Services;

/// <summary>
/// Service for AI-powered bank reconciliation assistance.
/// Handles statement parsing, transaction matching, and discrepancy explanation.
/// </summary>
public interface IReconciliationAIService
{
    /// <summary>
    /// Parses a bank statement (PDF or CSV) and extracts transaction data.
    /// Uses AI to identify dates, descriptions, and amounts from statement format.
    /// </summary>
    /// <param name="content">Raw text content extracted from the statement.</param>
    /// <param name="contentType">MIME type of the statement file.</param>
    /// <param name="accountName">Name of the account for context.</param>
    /// <param name="periodStart">Statement period start date.</param>
    /// <param name="periodEnd">Statement period end date.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>List of parsed statement transactions.</returns>
    Task<List<ParsedStatementTransaction>> ParseStatementAsync(
        string content,
        string contentType,
        string accountName,
        DateOnly periodStart,
        DateOnly periodEnd,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Matches parsed statement transactions with register transactions.
    /// Uses AI to understand fuzzy matching for descriptions and amount variations.
    /// </summary>
    /// <param name="statementTransactions">Transactions from the bank statement.</param>
    /// <param name="registerTransactions">Transactions from the in-app register.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>List of matches with confidence levels and explanations.</returns>
    Task<List<TransactionMatch>> MatchTransactionsAsync(
        List<ParsedStatementTransaction> statementTransactions,
        List<TransactionDto> registerTransactions,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Analyzes unmatched statement transactions to suggest what might be missing from the register.
    /// Provides categorization suggestions for new transactions.
    /// </summary>
    /// <param name="unmatchedTransactions">Statement transactions not found in register.</param>
    /// <param name="accountType">Type of account (checking, savings, credit).</param>
    /// <param name="periodStart">Statement period start.</param>
    /// <param name="periodEnd">Statement period end.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>List of suggested transactions to add with categorization.</returns>
    Task<List<MissingTransactionSuggestion>> AnalyzeMissingTransactionsAsync(
        List<ParsedStatementTransaction> unmatchedTransactions,
        string accountType,
        DateOnly periodStart,
        DateOnly periodEnd,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Explains the discrepancy between statement and register balances.
    /// </summary>
    /// <param name="statementBalance">Balance from bank statement.</param>
    /// <param name="clearedBalance">Calculated cleared balance in register.</param>
    /// <param name="unclearedTransactions">Transactions not yet reconciled.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Human-readable explanation of the discrepancy with suggested actions.</returns>
    Task<string> ExplainDiscrepancyAsync(
        decimal statementBalance,
        decimal clearedBalance,
        List<TransactionDto> unclearedTransactions,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Provides guidance when no statement file is available.
    /// </summary>
    /// <param name="accountName">Name of the account.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Guidance text on how to export transactions from online banking.</returns>
    Task<string> GetNoStatementGuidanceAsync(string accountName, CancellationToken cancellationToken = default);

    /// <summary>
    /// Performs a comprehensive analysis of a statement against the register.
    /// Combines parsing, matching, and suggestion generation in one call for efficiency.
    /// </summary>
    /// <param name="statementContent">Raw text content of the statement.</param>
    /// <param name="contentType">MIME type of the statement file.</param>
    /// <param name="accountName">Name of the account.</param>
    /// <param name="accountType">Type of account (checking, savings, credit, etc.).</param>
    /// <param name="periodStart">Statement period start date.</param>
    /// <param name="periodEnd">Statement period end date.</param>
    /// <param name="registerTransactions">Existing register transactions for matching.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Complete analysis result with matches and suggestions.</returns>
    Task<StatementAnalysisResult> AnalyzeStatementAsync(
        string statementContent,
        string contentType,
        string accountName,
        string accountType,
        DateOnly periodStart,
        DateOnly periodEnd,
        List<TransactionDto> registerTransactions,
        CancellationToken cancellationToken = default);
}
