namespace RenlaRa.Desktop.Services;

/// <summary>
/// Event args for completed model download.
/// </summary>
public class ModelDownloadCompletedEventArgs : EventArgs
{
    /// <summary>
    /// Name of the model that was downloaded.
    /// </summary>
    public string ModelName { get; init; } = string.Empty;

    /// <summary>
    /// Whether the download was successful.
    /// </summary>
    public bool Success { get; init; }

    /// <summary>
    /// Error message if download failed.
    /// </summary>
    public string? ErrorMessage { get; init; }

    /// <summary>
    /// Local path where the model was saved.
    /// </summary>
    public string? LocalPath { get; init; }
}
