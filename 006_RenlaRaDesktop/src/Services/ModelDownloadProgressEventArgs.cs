namespace RenlaRa.Desktop.Services;

/// <summary>
/// Event args for model download progress.
/// </summary>
public class ModelDownloadProgressEventArgs : EventArgs
{
    /// <summary>
    /// Name of the model being downloaded.
    /// </summary>
    public string ModelName { get; init; } = string.Empty;

    /// <summary>
    /// Download progress (0-100).
    /// </summary>
    public double ProgressPercent { get; init; }

    /// <summary>
    /// Bytes downloaded so far.
    /// </summary>
    public long BytesDownloaded { get; init; }

    /// <summary>
    /// Total bytes to download.
    /// </summary>
    public long TotalBytes { get; init; }

    /// <summary>
    /// Status message.
    /// </summary>
    public string StatusMessage { get; init; } = string.Empty;
}
