namespace RenlaRa.Application.StatementProcessing.Models;

// StatementValidationResult, BalanceValidationResult, DuplicateGroup and AnomalyFlag: the copies built are in
// StatementProcessingModels.cs, BalanceValidationResult.cs and DataQualityIssues.cs.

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

// DateRangeIssue: the copy built is in DataQualityIssues.cs.
