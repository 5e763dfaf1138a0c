using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Interfaces;
using System.Security.Cryptography;

namespace RenlaRa.Infrastructure.Data.Services;

/// <summary>
/// Service for managing attachment file storage on disk.
/// Uses centralized hash-based storage at %APPDATA%/RenlaRa/Attachments.
/// </summary>
public class AttachmentStorageService : IAttachmentStorageService
{
    private readonly ILogger<AttachmentStorageService> _logger;
    /// <summary>
    /// Every stored file lives directly in this one folder under the user's roaming app data,
    /// shared by all ledgers.
    /// </summary>
    private readonly string _attachmentsFolderPath;
    private readonly LocalDiskFileStore _blobStore;

    public AttachmentStorageService(ILogger<AttachmentStorageService> logger)
    {
        _logger = logger;

        // Centralized folder: %APPDATA%/RenlaRa/Attachments
        var appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        _attachmentsFolderPath = Path.Combine(appDataFolder, "RenlaRa", "Attachments");
        _blobStore = new LocalDiskFileStore(_attachmentsFolderPath);

        _logger.LogInformation(
            "Attachment storage at: {Path}", _attachmentsFolderPath);
    }

    /// <summary>
    /// Gets the full path to the attachments folder.
    /// </summary>
    public string AttachmentsFolderPath => _attachmentsFolderPath;

    /// <summary>
    /// Stores a file and returns the storage path and content hash.
    /// </summary>
    public async Task<(string Sha256, string? Extension)> StoreFileAsync(string fileName, byte[] content, CancellationToken ct = default)
    {
        var extension = Path.GetExtension(fileName).ToLowerInvariant();
        // The store returns the hash; the stored name is that hash plus the lowercased extension,
        // e.g. "ab12…ef.pdf".
        var hash = await _blobStore.PutAsync(content, extension, ct);
        return (hash + extension, hash);
    }

    /// <summary>
    /// Stores a file from a stream (memory efficient) and returns the storage path and content hash.
    /// </summary>
    public async Task<(string Sha256, string? Extension)> StoreFileAsync(string fileName, Stream stream, CancellationToken ct = default)
    {
        var extension = Path.GetExtension(fileName).ToLowerInvariant();
        var hash = await _blobStore.PutAsync(stream, extension, ct);
        return (hash + extension, hash);
    }

    /// <summary>
    /// Gets the full path to a stored file.
    /// </summary>
    public string GetFullPath(string storagePath)
    {
        // The storage path must be a bare file name. A path containing folders would point outside
        // the central layout.
        return Path.Combine(_attachmentsFolderPath, storagePath);
    }

    /// <summary>
    /// Gets the file content as a byte array.
    /// </summary>
    public async Task<byte[]> ReadFileAsync(string storagePath, CancellationToken ct = default)
    {
        var fullPath = GetFullPath(storagePath);

        if (!File.Exists(fullPath))
        {
            throw new FileNotFoundException($"Attachment file not found: {storagePath}");
        }

        return await File.ReadAllBytesAsync(fullPath, ct);
    }

    /// <summary>
    /// Opens a read stream for a stored file.
    /// </summary>
    public Stream OpenRead(string storagePath)
    {
        var fullPath = GetFullPath(storagePath);

        if (!File.Exists(fullPath))
        {
            throw new FileNotFoundException($"Attachment file not found: {storagePath}");
        }

        return File.OpenRead(fullPath);
    }

    /// <summary>
    /// Deletes a stored file.
    /// </summary>
    public bool DeleteFile(string storagePath)
    {
        var fullPath = GetFullPath(storagePath);

        if (File.Exists(fullPath))
        {
            // Deleting does not check references, so a caller should check IsReferencedAsync first
            // when rows may share a hash.
            File.Delete(fullPath);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Checks if a file exists.
    /// </summary>
    public bool FileExists(string storagePath)
    {
        return File.Exists(GetFullPath(storagePath));
    }

    /// <summary>
    /// Computes SHA256 hash of file content.
    /// </summary>
    public string ComputeHash(byte[] content)
    {
        var hash = SHA256.HashData(content);
        // Lowercase hex, 64 characters, the same form the statement migration treats as already
        // migrated.
        return Convert.ToHexString(hash).ToLowerInvariant();
    }
}
