namespace RenlaRa.Application.Common.Interfaces;

/// <summary>
/// Service for generating thumbnails for attached files.
/// </summary>
public interface IThumbnailService
{
    /// <summary>
    /// Generates a thumbnail from a source file path and saves it as PNG.
    /// Returns the storage path of the generated thumbnail.
    /// </summary>
    /// <param name="sourceStoragePath">Path to the source image file.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Path to the generated thumbnail file.</returns>
    Task<string> GenerateThumbnailAsync(string sourceStoragePath, CancellationToken ct = default);

    /// <summary>
    /// Generates a thumbnail from raw file content and saves it as PNG.
    /// </summary>
    /// <param name="content">Raw file content bytes.</param>
    /// <param name="destinationStoragePath">Path where the thumbnail will be saved.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Path to the generated thumbnail file.</returns>
    Task<string> GenerateThumbnailAsync(byte[] content, string destinationStoragePath, CancellationToken ct = default);

    /// <summary>
    /// Generates a thumbnail from raw file content and returns the PNG bytes.
    /// Does not save to file storage.
    /// </summary>
    /// <param name="content">Raw file content bytes.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Thumbnail PNG bytes, or null if the content is not a supported image format.</returns>
    Task<byte[]?> GenerateThumbnailBytesAsync(byte[] content, CancellationToken ct = default);

    /// <summary>
    /// Checks if a file extension is supported for thumbnail generation.
    /// </summary>
    /// <param name="extension">File extension (e.g., ".jpg", ".png").</param>
    /// <returns>True if the extension is supported.</returns>
    bool SupportsThumbnail(string extension);

    /// <summary>
    /// Configurable thumbnail max dimension in pixels.
    /// </summary>
    int ThumbnailSize { get; }
}
