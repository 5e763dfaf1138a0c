namespace RenlaRa.Desktop.Services;

/// <summary>
/// Shared temp-directory layout for materializing attachment blobs for viewing/printing.
/// Files are written to a well-known directory and named by content hash.
/// </summary>
public static class AttachmentTempFiles
{
    private static string Dir => Path.Combine(Path.GetTempPath(), "RenlaRa", "view");

    /// <summary>
    /// Returns the temp path an attachment with this content hash and extension would be
    /// materialized at — stable across calls, so callers can find it later.
    /// </summary>
    public static string PathFor(string contentHash, string fileExtension)
    {
        var ext = string.IsNullOrEmpty(fileExtension) ? string.Empty : (fileExtension.StartsWith('.') ? fileExtension : "." + fileExtension);
        var safeHash = string.IsNullOrWhiteSpace(contentHash) ? Guid.NewGuid().ToString("N") : contentHash;
        return Path.Combine(Dir, safeHash + ext);
    }

    /// <summary>
    /// Writes the bytes to a temp file named by content hash (overwriting if a previous
    /// copy exists) and returns its full path.
    /// </summary>
    public static async Task<string> MaterializeAsync(byte[] bytes, string contentHash, string fileExtension, CancellationToken ct = default)
    {
        Directory.CreateDirectory(Dir);
        var filePath = PathFor(contentHash, fileExtension);
        if (!File.Exists(filePath) || new FileInfo(filePath).Length != bytes.Length)
        {
            await File.WriteAllBytesAsync(filePath, bytes, ct);
        }
        return filePath;
    }
}
