using RenlaRa.Application.StatementProcessing.Models;

namespace RenlaRa.Application.StatementProcessing.Interfaces;

/// <summary>
/// Validates extracted statement transactions for quality and consistency.
/// </summary>
public interface IStatementValidator
{
    /// <summary>
    /// Validate a complete processing result.
    /// </summary>
    /// <param name="result">Processing result to validate.</param>
    /// <returns>Validation result.</returns>
    StatementValidationResult Validate(StatementProcessingResult result);

    /// <summary>
    /// Validate that transactions sum to expected balance change.
    /// </summary>
    /// <param name="beginningBalance">Starting balance.</param>
    /// <param name="endingBalance">Ending balance.</param>
    /// <param name="transactions">Transactions to validate.</param>
    /// <param name="tolerancePercent">Acceptable variance percentage.</param>
    /// <param name="toleranceAbsolute">Acceptable absolute variance.</param>
    /// <returns>Balance validation result.</returns>
    BalanceValidationResult ValidateBalance(
        decimal? beginningBalance,
        decimal? endingBalance,
        IReadOnlyList<StatementTransaction> transactions,
        decimal tolerancePercent = 0.01m,
        decimal toleranceAbsolute = 1.00m);

    /// <summary>
    /// Detect duplicate transactions.
    /// </summary>
    /// <param name="transactions">Transactions to check for duplicates.</param>
    /// <returns>List of duplicate groups.</returns>
    IReadOnlyList<DuplicateGroup> DetectDuplicates(IReadOnlyList<StatementTransaction> transactions);

    /// <summary>
    /// Detect anomalous transactions.
    /// </summary>
    /// <param name="transactions">Transactions to check for anomalies.</param>
    /// <param name="accountType">Account type for context.</param>
    /// <returns>List of anomaly flags.</returns>
    IReadOnlyList<AnomalyFlag> DetectAnomalies(
        IReadOnlyList<StatementTransaction> transactions,
        string? accountType = null);

    /// <summary>
    /// Validate transaction dates fall within statement period.
    /// </summary>
    /// <param name="transactions">Transactions to validate.</param>
    /// <param name="statementStart">Statement period start date.</param>
    /// <param name="statementEnd">Statement period end date.</param>
    /// <returns>List of date range issues.</returns>
    IReadOnlyList<DateRangeIssue> ValidateDateRange(
        IReadOnlyList<StatementTransaction> transactions,
        DateOnly? statementStart,
        DateOnly? statementEnd);
}
