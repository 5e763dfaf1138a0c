namespace RenlaRa.Desktop.Services;

/// <summary>
/// Service for coordinating cache invalidation across ViewModels.
/// </summary>
public interface ICacheInvalidationService
{
    /// <summary>
    /// Raised when any cache type is invalidated.
    /// </summary>
    event EventHandler<CacheInvalidatedEventArgs>? CacheInvalidated;

    /// <summary>
    /// Invalidates all caches (used when switching files).
    /// </summary>
    /// <param name="source">Optional source identifier for logging/debugging.</param>
    void InvalidateAll(string? source = null);

    /// <summary>
    /// Invalidates accounts cache and related cascading caches.
    /// </summary>
    /// <param name="source">Optional source identifier for logging/debugging.</param>
    void InvalidateAccounts(string? source = null);

    /// <summary>
    /// Invalidates transactions cache and related cascading caches.
    /// </summary>
    /// <param name="source">Optional source identifier for logging/debugging.</param>
    void InvalidateTransactions(string? source = null);

    /// <summary>
    /// Invalidates categories cache and related cascading caches.
    /// </summary>
    /// <param name="source">Optional source identifier for logging/debugging.</param>
    void InvalidateCategories(string? source = null);

    /// <summary>
    /// Invalidates payees cache and related cascading caches.
    /// </summary>
    /// <param name="source">Optional source identifier for logging/debugging.</param>
    void InvalidatePayees(string? source = null);

    /// <summary>
    /// Marks a cache as dirty (needing refresh).
    /// </summary>
    /// <param name="cacheType">The type of cache to mark dirty.</param>
    void MarkDirty(CacheType cacheType);

    /// <summary>
    /// Checks if a cache is marked as dirty.
    /// </summary>
    /// <param name="cacheType">The cache type to check.</param>
    /// <returns>True if the cache needs refresh.</returns>
    bool IsDirty(CacheType cacheType);

    /// <summary>
    /// Marks a cache as clean (no longer needs refresh).
    /// </summary>
    /// <param name="cacheType">The cache type to mark clean.</param>
    void ClearDirty(CacheType cacheType);
}

/// <summary>
/// Interface for view models that can cache their state during navigation.
/// </summary>
public interface ICacheableViewModel
{
    /// <summary>
    /// Gets whether this view model should be cached when navigating away.
    /// </summary>
    bool ShouldCache { get; }

    /// <summary>
    /// Called when the view model is restored from cache.
    /// </summary>
    void OnRestoredFromCache();
}
