/*
 * Tracks which data caches (accounts, transactions, categories, payees) are stale and tells
 * listeners and, if a notifier is supplied, other running instances. Each Invalidate method marks
 * flags, raises CacheInvalidated synchronously on the caller's thread, and queues a broadcast that
 * a background loop sends through the notifier. Invalidations from other instances mark the same
 * flags and raise the event on the UI thread with a "remote:" source, which the broadcast step
 * skips so they are not sent back out. Consumers poll IsDirty and call ClearDirty after reloading.
 */
using System.Collections.Generic;
using System.Threading.Channels;
using Microsoft.Extensions.Logging;

namespace RenlaRa.Desktop.Services;

public class CacheInvalidationService : ICacheInvalidationService
{
    private readonly ILogger<CacheInvalidationService> _logger;
    private readonly IInterProcessCacheNotifier? _ipcNotifier;
    private readonly HashSet<CacheType> _dirtyFlags = new();
    private readonly object _lock = new();
    /// <summary>
    /// Unbounded queue so Invalidate callers never wait on inter-process sends; its single reader
    /// is the loop started in the constructor.
    /// </summary>
    private readonly Channel<(CacheType CacheType, string? Source)> _broadcastChannel = Channel.CreateUnbounded<(CacheType, string?)>();

    public event EventHandler<CacheInvalidatedEventArgs>? CacheInvalidated;

    public CacheInvalidationService(ILogger<CacheInvalidationService> logger, IInterProcessCacheNotifier? ipcNotifier = null)
    {
        _logger = logger;
        _ipcNotifier = ipcNotifier;

        if (_ipcNotifier != null)
        {
            _ipcNotifier.RemoteCacheInvalidated += OnRemoteCacheInvalidated;
            // The send loop exists only with a notifier; without one, BroadcastAsync returns
            // before writing, so the queue stays empty.
            _ = Task.Run(ProcessBroadcastQueueAsync);
        }
    }

    private void OnRemoteCacheInvalidated(object? sender, RemoteCacheInvalidatedEventArgs e)
    {
        _logger.LogInformation("[CacheInvalidation] Remote invalidation received: {CacheType} from {SenderId}", e.CacheType, e.SenderId);

        // A remote All is stored as the four specific flags, not as All itself.
        if (e.CacheType == CacheType.All)
        {
            lock (_lock)
            {
                _dirtyFlags.Add(CacheType.Accounts);
                _dirtyFlags.Add(CacheType.Transactions);
                _dirtyFlags.Add(CacheType.Categories);
                _dirtyFlags.Add(CacheType.Payees);
            }
        }
        else
        {
            MarkDirty(e.CacheType);
        }

        // The other copy's signal arrives on the pipe's background thread; listeners update the UI.
        Avalonia.Threading.Dispatcher.UIThread.Post(() => RaiseEvent(e.CacheType, $"remote:{e.Source}"));
    }

    public void InvalidateAll(string? source = null)
    {
        _logger.LogInformation("[CacheInvalidation] Invalidating ALL caches. Source={Source}", source);

        lock (_lock)
        {
            _dirtyFlags.Add(CacheType.Accounts);
            _dirtyFlags.Add(CacheType.Transactions);
            _dirtyFlags.Add(CacheType.Categories);
            _dirtyFlags.Add(CacheType.Payees);
        }

        // Listeners get one event with CacheType.All rather than one per cache type.
        RaiseEvent(CacheType.All, source);
        BroadcastAsync(CacheType.All, source);
    }

    public void InvalidateAccounts(string? source = null)
    {
        _logger.LogInformation("[CacheInvalidation] Invalidating Accounts cache. Source={Source}", source);
        MarkDirty(CacheType.Accounts);
        RaiseEvent(CacheType.Accounts, source);
        BroadcastAsync(CacheType.Accounts, source);
    }

    public void InvalidateTransactions(string? source = null)
    {
        _logger.LogInformation("[CacheInvalidation] Invalidating Transactions cache. Source={Source}", source);
        MarkDirty(CacheType.Transactions);
        RaiseEvent(CacheType.Transactions, source);
        BroadcastAsync(CacheType.Transactions, source);
    }

    public void InvalidateCategories(string? source = null)
    {
        _logger.LogInformation("[CacheInvalidation] Invalidating Categories cache. Source={Source}", source);
        MarkDirty(CacheType.Categories);
        RaiseEvent(CacheType.Categories, source);
        BroadcastAsync(CacheType.Categories, source);
    }

    public void InvalidatePayees(string? source = null)
    {
        _logger.LogInformation("[CacheInvalidation] Invalidating Payees cache. Source={Source}", source);
        MarkDirty(CacheType.Payees);
        RaiseEvent(CacheType.Payees, source);
        BroadcastAsync(CacheType.Payees, source);
    }

    private void BroadcastAsync(CacheType cacheType, string? source)
    {
        if (_ipcNotifier == null)
        {
            return;
        }

        // Sources carrying the "remote:" prefix that OnRemoteCacheInvalidated adds are not sent
        // on, preventing instances from echoing invalidations to each other.
        if (source != null && source.StartsWith("remote:"))
        {
            return;
        }

        // Queues without blocking; the background loop performs the actual send.
        _broadcastChannel.Writer.TryWrite((cacheType, source));
    }

    private async Task ProcessBroadcastQueueAsync()
    {
        await foreach (var (cacheType, source) in _broadcastChannel.Reader.ReadAllAsync())
        {
            try
            {
                // A failed send is logged at debug level and the loop moves on, so one failure
                // does not stop later broadcasts.
                await _ipcNotifier!.BroadcastInvalidationAsync(cacheType, source);
            }
            catch (Exception ex)
            {
                _logger.LogDebug(ex, "[CacheInvalidation] Failed to broadcast to other instances");
            }
        }
    }

    public void MarkDirty(CacheType cacheType)
    {
        lock (_lock)
        {
            _dirtyFlags.Add(cacheType);
        }
        _logger.LogDebug("[CacheInvalidation] Marked {CacheType} as dirty", cacheType);
    }

    public bool IsDirty(CacheType cacheType)
    {
        lock (_lock)
        {
            // An All flag makes every type report dirty; the Invalidate methods never add it, so
            // it appears only if a caller passes All to MarkDirty.
            if (_dirtyFlags.Contains(CacheType.All))
            {
                return true;
            }
            return _dirtyFlags.Contains(cacheType);
        }
    }

    public void ClearDirty(CacheType cacheType)
    {
        lock (_lock)
        {
            _dirtyFlags.Remove(cacheType);

            // All is removed when All itself is cleared or when none of the four specific flags
            // remain. Example: flags {All, Payees}; ClearDirty(Payees) leaves none of the four, so
            // All goes too. ClearDirty(All) leaves the specific flags in place.
            if (cacheType == CacheType.All ||
                (!_dirtyFlags.Contains(CacheType.Accounts) &&
                 !_dirtyFlags.Contains(CacheType.Transactions) &&
                 !_dirtyFlags.Contains(CacheType.Categories) &&
                 !_dirtyFlags.Contains(CacheType.Payees)))
            {
                _dirtyFlags.Remove(CacheType.All);
            }
        }
        _logger.LogDebug("[CacheInvalidation] Cleared dirty flag for {CacheType}", cacheType);
    }

    private void RaiseEvent(CacheType cacheType, string? source)
    {
        // Handlers run synchronously on whichever thread raised the event: the caller's thread for
        // local invalidations, the UI thread for remote ones.
        CacheInvalidated?.Invoke(this, new CacheInvalidatedEventArgs
        {
            CacheType = cacheType,
            Source = source
        });
    }
}
