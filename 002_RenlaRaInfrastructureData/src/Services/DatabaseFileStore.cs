/*
 * Stores file bytes in the FileContents table under the lower-case hex SHA-256 of their content,
 * so identical content is kept once. Writes hash the bytes and insert a row only when the hash is
 * new. Reads check a disk cache under the cache root first; on a miss they load the bytes from the
 * database and write them to that cache through a temporary file. Deletion first asks a
 * caller-supplied check whether the hash is still referenced, then removes the row and the cached
 * copy.
 */
using System.Security.Cryptography;
using Microsoft.EntityFrameworkCore;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Files;

namespace RenlaRa.Infrastructure.Data.Services;

/// <summary>
/// Content-addressed blob store inside the company database (FileContents, keyed by SHA-256), for
/// the server providers. Each call works on a fresh context from the factory. Blobs read once are
/// also kept under the cache root, named by hash, so repeated reads do not go to the server.
/// </summary>
public sealed class DatabaseFileStore : IFileBlobStore
{
    /// <summary>
    /// Called once per operation. Each context is disposed when its call ends.
    /// </summary>
    private readonly Func<RenlaRaDbContext> _contextFactory;
    private readonly string _cacheRoot;

    public DatabaseFileStore(Func<RenlaRaDbContext> contextFactory, string cacheRoot)
    {
        _contextFactory = contextFactory;
        _cacheRoot = cacheRoot;
    }

    public async Task<string> PutAsync(Stream content, string fileExtension, CancellationToken ct = default)
    {
        // Buffers the whole stream in memory, then hands the bytes to the other overload for
        // hashing and storing.
        using var buffer = new MemoryStream();
        await content.CopyToAsync(buffer, ct);
        return await PutAsync(buffer.ToArray(), fileExtension, ct);
    }

    public async Task<string> PutAsync(byte[] content, string fileExtension, CancellationToken ct = default)
    {
        // The same bytes always give the same key. The extension only sets the MIME type of the
        // first insert.
        var sha256 = Convert.ToHexStringLower(SHA256.HashData(content));
        await using var context = _contextFactory();
        // A repeat put of bytes already stored writes nothing and returns the existing hash.
        if (!await context.FileContents.AnyAsync(f => f.Sha256 == sha256, ct))
        {
            context.FileContents.Add(FileContent.Create(sha256, content, MimeTypeOf(fileExtension)));
            await context.SaveChangesAsync(ct);
        }
        return sha256;
    }

    public async Task<Stream> OpenReadAsync(string sha256, CancellationToken ct = default)
        => new MemoryStream(await ReadAllAsync(sha256, ct), writable: false);

    public async Task<byte[]> ReadAllAsync(string sha256, CancellationToken ct = default)
    {
        var cached = CachePath(sha256);
        // CachePath validates the hash first, so a malformed hash throws ArgumentException before
        // any lookup. On a cache hit the database is not queried.
        if (File.Exists(cached))
            return await File.ReadAllBytesAsync(cached, ct);

        await using var context = _contextFactory();
        var content = await context.FileContents.AsNoTracking()
            .Where(f => f.Sha256 == sha256)
            .Select(f => f.Content)
            .FirstOrDefaultAsync(ct)
            ?? throw new FileNotFoundException($"No stored file has the hash {sha256}.");

        Directory.CreateDirectory(_cacheRoot);
        // The bytes go to a uniquely named temporary file that is then moved over the final name,
        // so a reader never sees a partly written cache file. The finally block removes the
        // temporary file if the write failed or was cancelled before the move.
        var temp = cached + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try
        {
            await File.WriteAllBytesAsync(temp, content, ct);
            File.Move(temp, cached, overwrite: true);
        }
        finally
        {
            if (File.Exists(temp))
                File.Delete(temp);
        }
        return content;
    }

    public async Task<bool> ExistsAsync(string sha256, CancellationToken ct = default)
    {
        await using var context = _contextFactory();
        return await context.FileContents.AnyAsync(f => f.Sha256 == sha256, ct);
    }

    public async Task<bool> DeleteIfUnreferencedAsync(
        string sha256,
        Func<string, CancellationToken, Task<bool>> isReferenced,
        CancellationToken ct = default)
    {
        // The reference check runs before any context is created, and a referenced hash is left
        // untouched.
        if (await isReferenced(sha256, ct))
            return false;

        await using var context = _contextFactory();
        // ExecuteDeleteAsync removes the row in SQL without loading the blob. The method returns
        // true only if a row was deleted, but any cached copy is removed either way.
        var deleted = await context.FileContents.Where(f => f.Sha256 == sha256).ExecuteDeleteAsync(ct) > 0;
        var cached = CachePath(sha256);
        if (File.Exists(cached))
            File.Delete(cached);
        return deleted;
    }

    /// <summary>
    /// Hashes are lower-case hex, so only the hash's own characters reach the file name.
    /// </summary>
    private string CachePath(string sha256)
    {
        // Requires exactly 64 hex digits. Upper-case input is accepted and lowered, so both cases
        // map to the same cache file.
        if (sha256.Length != 64 || !sha256.All(Uri.IsHexDigit))
            throw new ArgumentException("Not a SHA-256 hash.", nameof(sha256));
        return Path.Combine(_cacheRoot, sha256.ToLowerInvariant());
    }

    /// <summary>
    /// The leading dot and case are ignored, so ".JPG" gives "image/jpeg". An empty or unknown
    /// extension gives "application/octet-stream".
    /// </summary>
    private static string MimeTypeOf(string fileExtension) => fileExtension.TrimStart('.').ToLowerInvariant() switch
    {
        "png" => "image/png",
        "jpg" or "jpeg" => "image/jpeg",
        "gif" => "image/gif",
        "bmp" => "image/bmp",
        "webp" => "image/webp",
        "svg" => "image/svg+xml",
        "pdf" => "application/pdf",
        "txt" => "text/plain",
        "csv" => "text/csv",
        _ => "application/octet-stream"
    };
}
