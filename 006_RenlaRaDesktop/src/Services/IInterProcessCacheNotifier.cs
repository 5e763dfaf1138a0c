/*
 * Declares broadcasting a cache type's invalidation to other processes and an event for
 * invalidations received from them, with start and stop.
 */
using System.IO.Pipes;
using Microsoft.Extensions.Logging;

namespace RenlaRa.Desktop.Services;

public interface IInterProcessCacheNotifier : IDisposable
{
    Task BroadcastInvalidationAsync(CacheType cacheType, string? source = null);
    event EventHandler<RemoteCacheInvalidatedEventArgs>? RemoteCacheInvalidated;
    Task StartAsync(CancellationToken ct = default);
    Task StopAsync();
}
