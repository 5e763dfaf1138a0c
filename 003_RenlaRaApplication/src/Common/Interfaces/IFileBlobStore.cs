namespace RenlaRa.Application.Common.Interfaces;

/// <summary>
/// Content-addressable blob store for user-attached files (logos, images,
/// banners). Bytes are stored once per SHA-256 hash; callers keep the hash
/// in their entity and use it as the lookup key.
///
/// This is separate from <see cref="IFileStorageService"/> which handles
/// bank statement files. The blob store is database-rooted and works
/// identically on SQLite, SQL Server and PostgreSQL.
///
/// Soft-delete semantics:
/// deleting an entity that references a blob never touches the blob. A
/// later <see cref="DeleteIfUnreferencedAsync"/> call (driven by a sweep
/// the consumer runs) reclaims bytes once no live entity points at the
/// hash.
/// </summary>
public interface IFileBlobStore
{
    /// <summary>
    /// Stores the bytes and returns their SHA-256 hash. If a blob with that
    /// hash already exists, no new bytes are written and the existing hash
    /// is returned — natural server-side deduplication.
    /// </summary>
    Task<string> PutAsync(Stream content, string fileExtension, CancellationToken ct = default);

    /// <summary>
    /// Convenience overload that buffers the bytes and forwards to the
    /// stream-based <see cref="PutAsync(Stream,string,CancellationToken)"/>.
    /// </summary>
    Task<string> PutAsync(byte[] content, string fileExtension, CancellationToken ct = default);

    /// <summary>
    /// Returns a read-only stream over the stored bytes. The caller is
    /// responsible for disposing the stream.
    /// </summary>
    Task<Stream> OpenReadAsync(string sha256, CancellationToken ct = default);

    /// <summary>
    /// Loads the entire blob into memory. Use only for small payloads
    /// (thumbnails, small icons) — prefer <see cref="OpenReadAsync"/> for
    /// anything larger.
    /// </summary>
    Task<byte[]> ReadAllAsync(string sha256, CancellationToken ct = default);

    /// <summary>
    /// Returns true when a row exists for the given hash.
    /// </summary>
    Task<bool> ExistsAsync(string sha256, CancellationToken ct = default);

    /// <summary>
    /// Deletes the blob if and only if no live entity references it.
    /// The <paramref name="isReferenced"/> delegate is handed the hash and
    /// should return true when some entity still uses it (e.g. any
    /// <c>BankAccount</c> with <c>LogoSha256 == sha</c>). When the
    /// delegate returns true the blob is left alone.
    ///
    /// Returns true when the blob was deleted, false when it was preserved.
    /// </summary>
    Task<bool> DeleteIfUnreferencedAsync(
        string sha256,
        Func<string, CancellationToken, Task<bool>> isReferenced,
        CancellationToken ct = default);
}
