namespace RenlaRa.Application.StatementProcessing.Models;

/// <summary>
/// Result of comprehensive statement validation.
/// </summary>
/// <param name="IsValid">Whether the statement is valid (no critical issues).</param>
/// <param name="Confidence">Overall confidence score (0.0-1.0).</param>
/// <param name="Issues">All validation issues found.</param>
/// <param name="BalanceValidation">Balance validation result, if applicable.</param>
/// <param name="DuplicateGroups">Detected duplicate transaction groups.</param>
/// <param name="AnomalyFlags">Detected anomalous transactions.</param>
/// <param name="DateRangeIssues">Date range validation issues.</param>
public record StatementValidationResult(
    bool IsValid,
    decimal Confidence,
    IReadOnlyList<ValidationIssue> Issues,
    BalanceValidationResult? BalanceValidation,
    IReadOnlyList<DuplicateGroup>? DuplicateGroups,
    IReadOnlyList<AnomalyFlag>? AnomalyFlags,
    IReadOnlyList<DateRangeIssue>? DateRangeIssues);

/// <summary>
/// Balance validation result.
/// </summary>
/// <param name="IsBalanced">Whether balance calculation matches within tolerance.</param>
/// <param name="ExpectedChange">Expected balance change from transactions.</param>
/// <param name="ActualChange">Actual balance change (ending - beginning).</param>
/// <param name="VarianceAmount">Absolute variance amount.</param>
/// <param name="VariancePercent">Variance as percentage.</param>
/// <param name="BeginningBalance">Beginning balance from statement.</param>
/// <param name="EndingBalance">Ending balance from statement.</param>
/// <param name="CalculatedEndingBalance">Calculated ending balance from transactions.</param>
public record BalanceValidationResult(
    bool IsBalanced,
    decimal ExpectedChange,
    decimal ActualChange,
    decimal VarianceAmount,
    decimal VariancePercent,
    decimal? BeginningBalance,
    decimal? EndingBalance,
    decimal? CalculatedEndingBalance);

/// <summary>
/// Group of potential duplicate transactions.
/// </summary>
/// <param name="PrimaryIndex">Index of the primary (original) transaction.</param>
/// <param name="DuplicateIndices">Indices of detected duplicates.</param>
/// <param name="MatchType">Type of duplicate match.</param>
/// <param name="Confidence">Confidence of duplicate detection (0.0-1.0).</param>
public record DuplicateGroup(
    int PrimaryIndex,
    IReadOnlyList<int> DuplicateIndices,
    string MatchType,
    decimal Confidence);

/// <summary>
/// Anomaly flag for statement transaction.
/// </summary>
/// <param name="TransactionIndex">Index of anomalous transaction.</param>
/// <param name="AnomalyType">Type of anomaly detected.</param>
/// <param name="Description">Human-readable description.</param>
/// <param name="Severity">Severity level.</param>
public record AnomalyFlag(
    int TransactionIndex,
    AnomalyType AnomalyType,
    string Description,
    AnomalySeverity Severity);

/// <summary>
/// Type of transaction anomaly.
/// </summary>
public enum AnomalyType
{
    /// <summary>
    /// Unusually large amount for account/statement.
    /// </summary>
    LargeAmount,

    /// <summary>
    /// Suspiciously round number (possible test transaction).
    /// </summary>
    RoundNumber,

    /// <summary>
    /// Date appears outside statement range or illogical.
    /// </summary>
    UnusualDate,

    /// <summary>
    /// Type doesn't match expected pattern.
    /// </summary>
    UnusualType,

    /// <summary>
    /// Potential test/placeholder transaction.
    /// </summary>
    TestTransaction
}

/// <summary>
/// Severity of anomaly.
/// </summary>
public enum AnomalySeverity
{
    /// <summary>
    /// Informational, likely legitimate.
    /// </summary>
    Info,

    /// <summary>
    /// Suspicious, warrants review.
    /// </summary>
    Warning,

    /// <summary>
    /// Likely error, requires correction.
    /// </summary>
    Error
}

/// <summary>
/// Date range validation issue.
/// </summary>
/// <param name="TransactionIndex">Index of transaction.</param>
/// <param name="TransactionDate">Transaction date.</param>
/// <param name="ExpectedRange">Expected date range.</param>
/// <param name="Message">Issue description.</param>
public record DateRangeIssue(
    int TransactionIndex,
    DateOnly TransactionDate,
    string ExpectedRange,
    string Message);
