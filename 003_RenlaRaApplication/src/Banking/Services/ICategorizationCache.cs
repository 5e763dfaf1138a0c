using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Banking.Services;

/// <summary>
/// Pre-loaded cache of payee→category mappings for instant lookup
/// </summary>
public interface ICategorizationCache
{
    /// <summary>
    /// Whether the cache has been loaded
    /// </summary>
    bool IsLoaded { get; }

    /// <summary>
    /// Number of entries in the cache
    /// </summary>
    int EntryCount { get; }

    /// <summary>
    /// Warm the cache by loading all mappings from the database
    /// </summary>
    Task WarmCacheAsync(CancellationToken ct = default);

    /// <summary>
    /// Try to get category for a payee name from cache.
    /// Returns null if no mapping found (NOT a guarantee the payee doesn't exist - just not cached).
    /// </summary>
    PayeeCategoryCacheEntry? TryGetCategory(string payeeName);

    /// <summary>
    /// Add a new mapping to the cache (called after successful learning)
    /// </summary>
    void AddMapping(string payeeName, Guid categoryId, string categoryName, string categoryPath, BusinessType businessType);

    /// <summary>
    /// Invalidate the cache (call after significant data changes)
    /// </summary>
    void Invalidate();
}
