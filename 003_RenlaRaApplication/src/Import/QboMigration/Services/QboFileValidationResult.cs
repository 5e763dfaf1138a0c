namespace RenlaRa.Application.Import.QboMigration.Services;

/// <summary>
/// Result of validating a QBO export file
/// </summary>
public record QboFileValidationResult
{
    /// <summary>
    /// Is the file valid QBO export?
    /// </summary>
    public bool IsValid { get; init; }

    /// <summary>
    /// Error message if validation failed
    /// </summary>
    public string? ErrorMessage { get; init; }

    /// <summary>
    /// Number of valid data rows
    /// </summary>
    public int RowCount { get; init; }

    /// <summary>
    /// Detected file type
    /// </summary>
    public string? FileType { get; init; }

    /// <summary>
    /// Create a valid result
    /// </summary>
    public static QboFileValidationResult Valid(int rowCount, string fileType) =>
        new()
        {
            IsValid = true,
            RowCount = rowCount,
            FileType = fileType
        };

    /// <summary>
    /// Create an invalid result
    /// </summary>
    public static QboFileValidationResult Invalid(string errorMessage) =>
        new()
        {
            IsValid = false,
            ErrorMessage = errorMessage
        };
}
