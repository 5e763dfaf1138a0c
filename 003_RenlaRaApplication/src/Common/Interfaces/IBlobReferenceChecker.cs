namespace RenlaRa.Application.Common.Interfaces;

/// <summary>
/// Checks whether a blob (by SHA-256) is still referenced by any attachment record.
/// Used for garbage collection — delete orphaned blobs on startup.
/// </summary>
public interface IBlobReferenceChecker
{
    /// <summary>
    /// Returns true if any transaction, receipt, payment, journal entry, or statement
    /// references this blob by SHA-256 hash.
    /// </summary>
    Task<bool> IsReferencedAsync(string sha256, CancellationToken ct = default);
}
