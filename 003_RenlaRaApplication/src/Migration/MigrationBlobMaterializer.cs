using RenlaRa.Application.Common.Interfaces;

namespace RenlaRa.Application.Migration;

/// <summary>
/// Reference to one blob: a 64-hex-char SHA-256 and the extension (".pdf", ".xlsx") captured at import.
/// </summary>
public readonly record struct BlobRef(string Sha256, string Extension);

/// <summary>
/// Outcome of materializing the blobs the migrated rows reference. <c>HasLoss</c> is true when any referenced
/// blob could not be written: a cutover driven by that set has a broken receipt/attachment pointer, which is
/// exactly the silent receipt-stripping defect this exists to prevent. <c>MissingFromSource</c> is a distinct
/// signal (the reference dangling before migration) and does not by itself force <c>HasLoss</c>.
/// </summary>
public sealed record BlobMaterializationResult(
    int Copied,
    int AlreadyPresent,
    IReadOnlyList<string> MissingFromSource,
    IReadOnlyList<string> FailedToWrite)
{
    /// <summary>
    /// Only write failures count as loss; blobs missing from the source are reported separately and
    /// leave this false.
    /// </summary>
    public bool HasLoss => FailedToWrite.Count > 0;
}

/// <summary>
/// Application-layer slice of the data migration. Copies the bytes behind a
/// migrated set of references from one blob store to another, streaming through the stores' own layout logic
/// and never reading or writing a directory by path itself.
/// </summary>
public sealed class MigrationBlobMaterializer
{
    /// <summary>
    /// Copies every referenced blob that <paramref name="target"/> does not already hold. Safe to re-run:
    /// anything already present is left untouched, byte for byte, so a resumed migration converges rather
    /// than erroring on the set the first run already wrote.
    /// </summary>
    public async Task<BlobMaterializationResult> MaterializeAsync(
        IFileBlobStore source,
        IFileBlobStore target,
        IReadOnlyCollection<BlobRef> referenced,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(source);
        ArgumentNullException.ThrowIfNull(target);
        ArgumentNullException.ThrowIfNull(referenced);

        var copied = 0;
        var alreadyPresent = 0;
        var missingFromSource = new List<string>();
        var failedToWrite = new List<string>();

        // Hashes are compared case-insensitively, so "AB.." and "ab.." are copied and counted
        // once; blank hashes are skipped without being counted anywhere.
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var blob in referenced)
        {
            ct.ThrowIfCancellationRequested();

            if (string.IsNullOrWhiteSpace(blob.Sha256) || !seen.Add(blob.Sha256))
            {
                continue;
            }

            // A blob already in the target is never read or rewritten, which lets a re-run pick up
            // where an earlier run stopped.
            if (await target.ExistsAsync(blob.Sha256, ct))
            {
                alreadyPresent++;
                continue;
            }

            byte[] bytes;
            try
            {
                bytes = await source.ReadAllAsync(blob.Sha256, ct);
            }
            catch (FileNotFoundException)
            {
                missingFromSource.Add(blob.Sha256);
                continue;
            }

            // The target picks the stored name from the bytes and extension, so success is
            // confirmed by checking for the expected hash afterwards instead of trusting the put.
            await target.PutAsync(bytes, blob.Extension ?? string.Empty, ct);

            if (await target.ExistsAsync(blob.Sha256, ct))
            {
                copied++;
            }
            else
            {
                failedToWrite.Add(blob.Sha256);
            }
        }

        return new BlobMaterializationResult(copied, alreadyPresent, missingFromSource, failedToWrite);
    }
}
