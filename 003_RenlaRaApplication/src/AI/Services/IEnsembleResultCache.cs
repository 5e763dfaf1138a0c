using RenlaRa.Application.AI.DTOs;

namespace RenlaRa.Application.AI.Services;

/// <summary>
/// Payee-scoped cache of per-provider votes used by the ensemble.
///
/// The cache stores the FULL <see cref="ProviderVote"/> record per (normalizedPayee, providerName),
/// including confidence and reasoning. Those fields participate in Pass-2 consensus-weight math
/// (see ConsensusBuilder) and must not be dropped when serving cache hits.
///
/// Storage bound is session-scoped: entries live for the lifetime of the application process
/// (not for the ensemble run). When the session ends, the cache is garbage-collected, so no
/// explicit capacity or eviction logic is required.
///
/// Thread-safe: reads/writes from parallel provider tasks must not require external locking.
/// </summary>
public interface IEnsembleResultCache
{
    /// <summary>
    /// Try to return the cached vote for a provider+payee pair.
    /// Misses return false and leave <paramref name="vote"/> as default.
    /// </summary>
    bool TryGet(string normalizedPayee, string providerName, out ProviderVote vote);

    /// <summary>
    /// Insert or overwrite a vote in the cache.
    /// Entries live for the application session; no capacity cap or LRU eviction.
    /// </summary>
    void Add(string normalizedPayee, string providerName, ProviderVote vote);

    /// <summary>
    /// Number of cached provider entries currently held in memory. Useful for observability.
    /// </summary>
    int EntryCount { get; }

    /// <summary>
    /// Drop every cached entry.
    /// </summary>
    void Clear();
}
