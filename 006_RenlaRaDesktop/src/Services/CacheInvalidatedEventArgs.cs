/*
 * Event data that names which cache type was invalidated and what source reported it.
 */
using Microsoft.Extensions.Logging;

namespace RenlaRa.Desktop.Services;

public class CacheInvalidatedEventArgs : EventArgs
{
    public CacheType CacheType { get; init; }
    public string Source { get; init; } = null!;
}
