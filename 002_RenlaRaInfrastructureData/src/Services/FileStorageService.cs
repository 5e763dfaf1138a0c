using RenlaRa.Application.Common.Interfaces;

namespace RenlaRa.Infrastructure.Data.Services;

/// <summary>
/// Keeps uploaded bank statements on local disk under the user's application-data folder, one
/// folder per account. Storage paths are relative to that root ("statements/{account}/{file}").
/// </summary>
public class FileStorageService : IFileStorageService
{
    private readonly string _root;

    public FileStorageService()
        : this(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "RenlaRa"))
    {
    }

    public FileStorageService(string root)
    {
        _root = root;
    }

    /// <summary>
    /// The stored name carries a fresh id before the original name, so two uploads of the same
    /// file name never overwrite each other.
    /// </summary>
    public async Task<string> SaveStatementAsync(Guid accountId, string fileName, byte[] content, CancellationToken cancellationToken = default)
    {
        var safeName = string.Concat(Path.GetFileName(fileName).Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
        var storagePath = Path.Combine("statements", accountId.ToString("N"), $"{Guid.NewGuid():N}_{safeName}");
        var fullPath = FullPath(storagePath);
        Directory.CreateDirectory(Path.GetDirectoryName(fullPath)!);
        await File.WriteAllBytesAsync(fullPath, content, cancellationToken);
        return storagePath.Replace('\\', '/');
    }

    public async Task<byte[]?> GetStatementAsync(string storagePath, CancellationToken cancellationToken = default)
    {
        var fullPath = FullPath(storagePath);
        return File.Exists(fullPath) ? await File.ReadAllBytesAsync(fullPath, cancellationToken) : null;
    }

    public Task DeleteStatementAsync(string storagePath, CancellationToken cancellationToken = default)
    {
        var fullPath = FullPath(storagePath);
        if (File.Exists(fullPath))
            File.Delete(fullPath);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Resolves a storage path under the root; a path that would leave the root is refused.
    /// </summary>
    private string FullPath(string storagePath)
    {
        var root = Path.GetFullPath(_root);
        var full = Path.GetFullPath(Path.Combine(root, storagePath.Replace('/', Path.DirectorySeparatorChar)));
        if (!full.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.Ordinal))
            throw new ArgumentException("The storage path points outside the statement store.", nameof(storagePath));
        return full;
    }
}
