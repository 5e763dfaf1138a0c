namespace RenlaRa.Desktop.Services;

/// <summary>
/// Result of file path validation.
/// </summary>
public class FileValidationResult
{
    /// <summary>
    /// Whether the file path is valid for a new file.
    /// </summary>
    public bool IsValid { get; init; }

    /// <summary>
    /// Error message if validation failed.
    /// </summary>
    public string? ErrorMessage { get; init; }

    /// <summary>
    /// Whether the file already exists.
    /// </summary>
    public bool FileExists { get; init; }

    /// <summary>
    /// Creates a successful validation result (file doesn't exist or can be overwritten).
    /// </summary>
    public static FileValidationResult Valid() => new() { IsValid = true };

    /// <summary>
    /// Creates a failed validation result with an error message.
    /// </summary>
    public static FileValidationResult Invalid(string errorMessage) => new()
    {
        IsValid = false,
        ErrorMessage = errorMessage
    };

    /// <summary>
    /// Creates a result indicating the file already exists.
    /// </summary>
    public static FileValidationResult Exists() => new()
    {
        IsValid = false,
        FileExists = true,
        ErrorMessage = "File already exists"
    };
}
