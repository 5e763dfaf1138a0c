using System.Collections.Concurrent;
using RenlaRa.Application.AI.DTOs;

namespace RenlaRa.Application.AI.Services;

/// <summary>
/// Caches provider votes to avoid redundant API calls during ensemble voting.
/// Thread-safe in-memory cache with configurable TTL.
/// </summary>
public class EnsembleResultCache : IEnsembleResultCache
{
    // Cache key: normalized_payee + "||" + provider_name
    // Cached value: ProviderVote + timestamp
    private readonly ConcurrentDictionary<string, (ProviderVote Vote, DateTime Timestamp)> _cache = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Entries are not evicted in the background; an expired entry stays in memory until a TryGet
    /// on the same key finds it stale and removes it.
    /// </summary>
    private readonly TimeSpan _ttl;

    public EnsembleResultCache() : this(TimeSpan.FromHours(24))
    {
    }

    public EnsembleResultCache(TimeSpan ttl)
    {
        _ttl = ttl;
    }

    /// <summary>
    /// Gets the count of cached entries (for debugging/monitoring).
    /// </summary>
    public int EntryCount => _cache.Count;

    public bool TryGet(string normalizedPayee, string providerName, out ProviderVote? vote)
    {
        // Keys compare case-insensitively, so payees or provider names differing only in case
        // share one entry.
        var key = MakeKey(normalizedPayee, providerName);

        if (_cache.TryGetValue(key, out var entry))
        {
            // Check if entry is still valid
            if (DateTime.UtcNow - entry.Timestamp < _ttl)
            {
                vote = entry.Vote;
                return true;
            }

            // Entry expired, remove it
            _cache.TryRemove(key, out _);
        }

        // A miss and an expired entry look the same to the caller.
        vote = null;
        return false;
    }

    public void Add(string normalizedPayee, string providerName, ProviderVote vote)
    {
        // Skip caching if vote had no confidence (abstained)
        if (vote.Confidence <= 0)
            return;

        var key = MakeKey(normalizedPayee, providerName);
        // Overwrites any earlier vote for the same key and restarts its TTL from now.
        _cache[key] = (vote, DateTime.UtcNow);
    }

    public void Clear()
    {
        _cache.Clear();
    }

    private static string MakeKey(string normalizedPayee, string providerName)
    {
        return $"{normalizedPayee}||{providerName}";
    }
}
