/*
 * Contract for tracking stale caches: Invalidate methods mark caches dirty and raise
 * CacheInvalidated, while MarkDirty, IsDirty and ClearDirty flag, poll and reset staleness without
 * any event.
 */
namespace RenlaRa.Desktop.Services;

public interface ICacheInvalidationService
{
    event EventHandler<CacheInvalidatedEventArgs> CacheInvalidated;
    void InvalidateAll(string? source = null);
    void InvalidateAccounts(string? source = null);
    void InvalidateTransactions(string? source = null);
    void InvalidateCategories(string? source = null);
    void InvalidatePayees(string? source = null);
    void MarkDirty(CacheType cacheType);
    bool IsDirty(CacheType cacheType);
    void ClearDirty(CacheType cacheType);
}
