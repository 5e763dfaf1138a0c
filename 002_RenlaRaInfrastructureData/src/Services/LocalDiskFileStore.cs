/*
 * Stores files on local disk under a root folder, naming each blob by the lowercase hex SHA-256 of
 * its bytes plus a normalized extension, so identical content shares one path. Both put overloads
 * write to a uniquely named .tmp file first and then move it into place. The stream overload
 * hashes while it copies. Lookups take only the hash and match the file whatever its extension,
 * skipping .tmp files.
 */
using RenlaRa.Application.Common.Interfaces;
using System.Security.Cryptography;

namespace RenlaRa.Infrastructure.Data.Services;

public sealed class LocalDiskFileStore : IFileBlobStore
{
    private readonly string _root;
    /// <summary>
    /// Creating the root up front lets later writes and enumerations skip existence checks.
    /// </summary>
    public LocalDiskFileStore(string root) { _root = root; Directory.CreateDirectory(_root); }

    private string PathFor(string sha256, string ext) => Path.Combine(_root, sha256 + ext);

    public async Task<string> PutAsync(byte[] content, string fileExtension, CancellationToken ct = default)
    {
        var sha = Convert.ToHexString(SHA256.HashData(content)).ToLowerInvariant();
        var ext = NormalizeExt(fileExtension);
        var full = PathFor(sha, ext);
        if (File.Exists(full)) return sha; // content-addressed => identical file already stored
        // Stage to a unique temp file and move into place so a partial/crashed write never leaves
        // a half-written blob at the canonical content-addressed path.
        var tmp = Path.Combine(_root, $"{Guid.NewGuid():N}.tmp");
        try
        {
            await File.WriteAllBytesAsync(tmp, content, ct);
            // overwrite: true lets the move succeed if another write stored the same hash after
            // the existence check above.
            File.Move(tmp, full, overwrite: true);
        }
        finally { if (File.Exists(tmp)) { try { File.Delete(tmp); } catch { } } }
        return sha;
    }

    public async Task<string> PutAsync(Stream content, string fileExtension, CancellationToken ct = default)
    {
        var ext = NormalizeExt(fileExtension);
        // Stream in chunks (uploads can be tens of MB) while hashing incrementally —
        // never buffer the whole body (the byte[] overload remains for other callers).
        var tmp = Path.Combine(_root, $"{Guid.NewGuid():N}.tmp");
        try
        {
            using var inc = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
            await using (var fs = new FileStream(tmp, FileMode.Create, FileAccess.Write, FileShare.None, 81920, useAsync: true))
            {
                var buf = new byte[81920];
                int n;
                while ((n = await content.ReadAsync(buf.AsMemory(0, buf.Length), ct)) > 0)
                {
                    // Each chunk is hashed and written in the same order, so the final hash
                    // describes exactly the bytes in the temp file.
                    inc.AppendData(buf, 0, n);
                    await fs.WriteAsync(buf.AsMemory(0, n), ct);
                }
            }
            var sha = Convert.ToHexString(inc.GetHashAndReset()).ToLowerInvariant();
            var full = PathFor(sha, ext);
            // When the blob already exists, the staged copy is dropped and the existing hash is
            // returned.
            if (File.Exists(full)) File.Delete(tmp);          // identical file already stored
            else File.Move(tmp, full, overwrite: true);
            return sha;
        }
        finally { if (File.Exists(tmp)) { try { File.Delete(tmp); } catch { } } }
    }

    public Task<Stream> OpenReadAsync(string sha256, CancellationToken ct = default)
        => Task.FromResult<Stream>(File.OpenRead(FindExisting(sha256) ?? throw new FileNotFoundException("Blob not found: " + sha256)));

    public async Task<byte[]> ReadAllAsync(string sha256, CancellationToken ct = default)
        => await File.ReadAllBytesAsync(FindExisting(sha256) ?? throw new FileNotFoundException("Blob not found: " + sha256), ct);

    /// <summary>
    /// The wildcard can match longer names with the same prefix, so only an exact
    /// name-without-extension match is kept; for hash "ab12", "ab12.pdf" matches but "ab12cd.pdf"
    /// does not.
    /// </summary>
    private string? FindExisting(string sha256)
        => Directory.EnumerateFiles(_root, sha256 + "*").FirstOrDefault(
            p => !p.EndsWith(".tmp", StringComparison.OrdinalIgnoreCase) &&
                 string.Equals(Path.GetFileNameWithoutExtension(p), sha256, StringComparison.OrdinalIgnoreCase));

    public Task<bool> ExistsAsync(string sha256, CancellationToken ct = default)
        => Task.FromResult(FindExisting(sha256) is not null);

    public async Task<bool> DeleteIfUnreferencedAsync(string sha256, Func<string, CancellationToken, Task<bool>> isReferenced, CancellationToken ct = default)
    {
        // Returns false both when the blob is still referenced and when no file is found.
        if (await isReferenced(sha256, ct)) return false;
        var existing = FindExisting(sha256);
        if (existing is null) return false;
        File.Delete(existing);
        return true;
    }

    /// <summary>
    /// For example, "PDF" and ".Pdf" both become ".pdf", and null or empty gives no extension.
    /// </summary>
    private static string NormalizeExt(string? ext)
        => string.IsNullOrEmpty(ext) ? "" : (ext.StartsWith('.') ? ext : "." + ext).ToLowerInvariant();
}
