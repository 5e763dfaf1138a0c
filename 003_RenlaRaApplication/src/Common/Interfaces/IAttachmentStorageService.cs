namespace RenlaRa.Application.Common.Interfaces;

/// <summary>
/// Content-addressed file storage for attachments.
/// Files stored at: %APPDATA%/RenlaRa/attachments/ab/abc123...{ext}
/// Backup-friendly flat structure with 2-char shard prefix for scalability.
/// Cross-platform: uses PlatformServices.GetDataDirectory for base path.
/// </summary>
public interface IAttachmentStorageService
{
    /// <summary>
    /// Stores a file, returns (sha256, extension) — deduplicates by hash.
    /// Extension is preserved from the original filename (.pdf, .jpg, .png, .docx, etc.)
    /// so files can be opened directly in native viewers without conversion.
    /// </summary>
    Task<(string Sha256, string? Extension)> StoreFileAsync(
        string fileName, byte[] content, CancellationToken ct = default);

    /// <summary>
    /// Stream overload; the hash is taken over the stream contents, so the same content from a file
    /// or from bytes yields the same storage entry.
    /// </summary>
    Task<(string Sha256, string? Extension)> StoreFileAsync(
        string fileName, Stream stream, CancellationToken ct = default);

    /// <summary>Full filesystem path for a storage_path like "ab/abc123...def.pdf"</summary>
    string GetFullPath(string storagePath);

    /// <summary>Reads a stored file's bytes from storage path (includes extension)</summary>
    Task<byte[]> ReadFileAsync(string storagePath, CancellationToken ct = default);

    /// <summary>Opens read stream from storage path</summary>
    Stream OpenRead(string storagePath);

    /// <summary>Deletes file — returns true if file was deleted</summary>
    bool DeleteFile(string storagePath);

    /// <summary>Check if file exists by storage path</summary>
    bool FileExists(string storagePath);

    /// <summary>Computes SHA-256 hash of bytes</summary>
    string ComputeHash(byte[] content);

    /// <summary>Path to attachments folder (current platform data directory)</summary>
    string AttachmentsFolderPath { get; }
}
