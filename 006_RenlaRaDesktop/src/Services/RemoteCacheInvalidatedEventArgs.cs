namespace RenlaRa.Desktop.Services;

/// <summary>
/// Event args for when remote sync invalidates a cache.
/// </summary>
public class RemoteCacheInvalidatedEventArgs : EventArgs
{
    /// <summary>
    /// Type of cache that was invalidated.
    /// </summary>
    public CacheType CacheType { get; init; }

    /// <summary>
    /// Source device/branch that triggered this invalidation.
    /// </summary>
    public string? Source { get; init; }

    /// <summary>
    /// Sender device/branch ID that triggered this invalidation.
    /// </summary>
    public string? SenderId { get; init; }
}
