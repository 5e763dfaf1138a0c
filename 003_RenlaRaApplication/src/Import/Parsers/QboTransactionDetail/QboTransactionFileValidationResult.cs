/*
 * Carries the outcome of ValidateFormat: either the counts and detected schema of a usable file,
 * or a single error message; instances come from the Valid and Invalid factories.
 */
namespace RenlaRa.Application.Import.Parsers.QboTransactionDetail;

/// <summary>
/// Result of validating a Transaction Detail Excel file.
/// </summary>
public record QboTransactionFileValidationResult
{
    public bool IsValid { get; init; }
    public string? ErrorMessage { get; init; }
    public IReadOnlyList<string> Warnings { get; init; } = Array.Empty<string>();
    public int TransactionCount { get; init; }
    public int AccountCount { get; init; }
    /// <summary>
    /// Defaults to true, so Invalid results also report true; read it only when IsValid is true.
    /// </summary>
    public bool HasClearedColumn { get; init; } = true; // Cleared column is mandatory
    public QboTransactionDetailSchema? DetectedSchema { get; init; }

    public static QboTransactionFileValidationResult Valid(
        int transactionCount,
        int accountCount,
        bool hasClearedColumn = true,
        List<string>? warnings = null,
        QboTransactionDetailSchema? detectedSchema = null)
    {
        // A null warnings list becomes an empty list, so Warnings is never null.
        return new QboTransactionFileValidationResult
        {
            IsValid = true,
            TransactionCount = transactionCount,
            AccountCount = accountCount,
            HasClearedColumn = hasClearedColumn,
            Warnings = warnings ?? new List<string>(),
            DetectedSchema = detectedSchema
        };
    }

    public static QboTransactionFileValidationResult Invalid(string errorMessage)
    {
        // Invalid leaves the counts at 0, Warnings empty and DetectedSchema null.
        return new QboTransactionFileValidationResult
        {
            IsValid = false,
            ErrorMessage = errorMessage
        };
    }
}
