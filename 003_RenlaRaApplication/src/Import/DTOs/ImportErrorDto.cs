namespace RenlaRa.Application.Import.DTOs;

/// <summary>
/// DTO for import error details.
/// </summary>
public record ImportErrorDto
{
    /// <summary>
    /// The row number in the source file where the error occurred (1-based).
    /// </summary>
    public int? RowNumber { get; init; }

    /// <summary>
    /// The field or column name that caused the error.
    /// </summary>
    public string? Field { get; init; }

    /// <summary>
    /// Human-readable error message.
    /// </summary>
    public string Message { get; init; } = null!;

    /// <summary>
    /// The raw value that caused the error (if applicable).
    /// </summary>
    public string? RawValue { get; init; }

    /// <summary>
    /// Creates an error for a specific row and field.
    /// </summary>
    public static ImportErrorDto ForRow(int rowNumber, string field, string message, string? rawValue = null)
        => new()
        {
            RowNumber = rowNumber,
            Field = field,
            Message = message,
            RawValue = rawValue
        };

    /// <summary>
    /// Creates an error for the entire file (no specific row).
    /// </summary>
    public static ImportErrorDto ForFile(string message)
        => new()
        {
            Field = "File",
            Message = message
        };
}
