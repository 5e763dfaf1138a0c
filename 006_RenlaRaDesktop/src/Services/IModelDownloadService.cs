namespace RenlaRa.Desktop.Services;

/// <summary>
/// Service for downloading and managing GGUF models.
/// </summary>
public interface IModelDownloadService
{
    /// <summary>
    /// Raised when download progress changes (for UI progress bar binding).
    /// </summary>
    event EventHandler<ModelDownloadProgressEventArgs>? DownloadProgressChanged;

    /// <summary>
    /// Raised when a model download has completed.
    /// </summary>
    event EventHandler<ModelDownloadCompletedEventArgs>? DownloadCompleted;

    /// <summary>
    /// True when a download is actively in progress.
    /// </summary>
    bool IsDownloading { get; }

    /// <summary>
    /// Current download progress 0-100 (0 if not downloading).
    /// </summary>
    double DownloadProgress { get; }

    /// <summary>
    /// Status message describing download state.
    /// </summary>
    string? StatusMessage { get; }

    /// <summary>
    /// Checks if a specific model is available on disk.
    /// </summary>
    /// <param name="modelName">Model identifier</param>
    /// <returns>True if model file exists</returns>
    bool IsModelAvailable(string modelName);

    /// <summary>
    /// Gets the full path to a model file.
    /// </summary>
    /// <param name="modelName">Model identifier</param>
    /// <returns>Absolute path to .gguf file</returns>
    string GetModelPath(string modelName);

    /// <summary>
    /// Ensures a model is downloaded and available. Downloads if necessary.
    /// </summary>
    /// <param name="modelName">Model identifier</param>
    /// <param name="cancellationToken">Cancel token for user-initiated cancellation</param>
    /// <returns>True if model is available (downloaded or already present), false on error</returns>
    Task<bool> EnsureModelDownloadedAsync(string modelName, CancellationToken cancellationToken = default);

    /// <summary>
    /// Cancels any in-progress download.
    /// </summary>
    void CancelDownload();

    /// <summary>
    /// Gets list of all available models with metadata.
    /// </summary>
    /// <returns>List of model metadata</returns>
    IReadOnlyList<ModelMetadata> GetAvailableModels();

    /// <summary>
    /// Gets recommended model based on user's hardware constraints.
    /// </summary>
    /// <param name="vramMB">Available GPU VRAM in MB (0 if unknown)</param>
    /// <param name="ramMB">Available system RAM in MB</param>
    /// <returns>Recommended model metadata based on constraints</returns>
    ModelMetadata GetRecommendedModel(int vramMB, int ramMB);

    /// <summary>
    /// Checks if any GGUF model is available locally.
    /// </summary>
    bool IsAnyModelAvailable();

    /// <summary>
    /// Gets metadata for a specific model by its friendly name.
    /// </summary>
    /// <param name="modelName">Model friendly name.</param>
    /// <returns>Model metadata, or null if not found in known models.</returns>
    ModelMetadata? GetModelMetadata(string modelName);

    /// <summary>
    /// Gets metadata for a specific model by its filename.
    /// </summary>
    /// <param name="fileName">Model filename.</param>
    /// <returns>Model metadata, or null if not found in known models.</returns>
    ModelMetadata? GetModelByFileName(string fileName);

    /// <summary>
    /// Gets the full path to the models directory.
    /// </summary>
    /// <returns>Absolute path to the model storage directory.</returns>
    string GetModelsDirectory();

    /// <summary>
    /// Deletes every partial download in the models folder.
    /// </summary>
    void DeleteAllPartialDownloads();
}
