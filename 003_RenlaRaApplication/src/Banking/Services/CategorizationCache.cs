using System.Collections.Concurrent;
using System.Diagnostics;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Banking.Services;

/// <summary>
/// In-memory cache for fast payee-to-category lookups during batch categorization.
/// Pre-loads all payee mappings from PayeeMaster to avoid per-transaction queries.
/// </summary>
public class CategorizationCache : ICategorizationCache
{
    private readonly IServiceScopeFactory _scopeFactory;
    private readonly ILogger<CategorizationCache> _logger;
    private readonly IDatabaseConnectionService _connectionService;

    // Cache configuration
    private static readonly TimeSpan CacheExpiry = TimeSpan.FromMinutes(10);

    // Primary cache: normalized payee name -> category mapping
    private readonly ConcurrentDictionary<string, PayeeCategoryCacheEntry> _cache = new(StringComparer.OrdinalIgnoreCase);

    // Category lookup for full path resolution
    private IReadOnlyDictionary<Guid, (string Name, string Path)>? _categoryLookup;

    // Cache state
    private volatile bool _isLoaded;
    /// <summary>
    /// MinValue together with _isLoaded set to false makes IsLoaded report false until the first
    /// warm-up finishes.
    /// </summary>
    private DateTime _loadedAt = DateTime.MinValue;
    private readonly SemaphoreSlim _loadLock = new(1, 1);

    public CategorizationCache(
        IServiceScopeFactory scopeFactory,
        ILogger<CategorizationCache> logger,
        IDatabaseConnectionService connectionService)
    {
        _scopeFactory = scopeFactory;
        _logger = logger;
        _connectionService = connectionService;

        // Subscribe to disconnect event to invalidate cache when user closes DB
        _connectionService.Disconnected += OnDatabaseDisconnected;
    }

    /// <summary>
    /// Called when database connection is closed - invalidate stale cache data.
    /// </summary>
    private void OnDatabaseDisconnected(object? sender, EventArgs e)
    {
        _logger.LogInformation("[Cache] Database disconnected - invalidating categorization cache");
        Invalidate();
    }

    /// <inheritdoc />
    public bool IsLoaded => _isLoaded && (DateTime.UtcNow - _loadedAt) < CacheExpiry;

    /// <inheritdoc />
    public int EntryCount => _cache.Count;

    /// <inheritdoc />
    public async Task WarmCacheAsync(CancellationToken ct = default)
    {
        // This check runs without the lock so a warm cache returns at once, and it is repeated
        // under the lock because another caller may have loaded the cache while this one waited.
        if (IsLoaded)
        {
            _logger.LogDebug("[Cache] Already loaded with {Count} entries", _cache.Count);
            return;
        }

        await _loadLock.WaitAsync(ct);
        try
        {
            // Double-check after acquiring lock
            if (IsLoaded)
                return;

            var sw = Stopwatch.StartNew();

            // Each load uses its own scope, so this long-lived cache never keeps scoped
            // repositories.
            using var scope = _scopeFactory.CreateScope();
            var payeeMasterRepo = scope.ServiceProvider.GetRequiredService<IPayeeMasterRepository>();
            var categoryRepo = scope.ServiceProvider.GetRequiredService<ICategoryRepository>();

            // Load all categories for path lookup
            var categories = await categoryRepo.GetAllAsync(ct);
            _categoryLookup = categories.ToDictionary(
                c => c.Id.Value,
                c => (c.Name, c.GetFullPath()));

            // Load all PayeeMaster records with default category (bulk query)
            var payees = await payeeMasterRepo.GetWithDefaultCategoryAsync(ct);

            // The old entries are cleared only after both queries succeed, so a failed load keeps
            // the previous cache.
            _cache.Clear();

            foreach (var payee in payees)
            {
                if (payee.DefaultCategoryId == null)
                    continue;

                // A payee whose default category is not among the loaded categories is skipped.
                if (!_categoryLookup.TryGetValue(payee.DefaultCategoryId.Value, out var catInfo))
                    continue;

                var entry = new PayeeCategoryCacheEntry(
                    payee.DefaultCategoryId.Value,
                    catInfo.Name,
                    catInfo.Path,
                    payee.DefaultBusinessType,
                    0.95m,
                    payee.UsageCount);

                // TryAdd keeps the first payee for each normalized name and ignores later
                // duplicates.
                _cache.TryAdd(payee.NormalizedName, entry);
            }

            // The load time is stamped as the last step, so the 10-minute window starts once all
            // entries are in place.
            _isLoaded = true;
            _loadedAt = DateTime.UtcNow;
            sw.Stop();

            _logger.LogInformation(
                "[Cache] Warmed in {ElapsedMs}ms: {PayeeCount} payee mappings, {CategoryCount} categories",
                sw.ElapsedMilliseconds, _cache.Count, _categoryLookup.Count);
        }
        finally
        {
            _loadLock.Release();
        }
    }

    /// <inheritdoc />
    public PayeeCategoryCacheEntry? TryGetCategory(string payeeName)
    {
        if (string.IsNullOrWhiteSpace(payeeName))
            return null;

        var normalizedName = NormalizePayeeName(payeeName);

        // Exact match first (fastest path)
        if (_cache.TryGetValue(normalizedName, out var entry))
        {
            _logger.LogDebug("[Cache] Exact match for '{Payee}' -> {Category}", payeeName, entry.CategoryName);
            return entry;
        }

        // Prefix match - most-used payee whose name starts with, or is a
        // prefix of, the normalized payee name (with reduced confidence).
        if (_cache.Count > 0)
        {
            // Both directions of the prefix test are checked, and on ties the most-used payee
            // wins. This scans every entry, so each miss costs time proportional to the cache
            // size.
            var prefixMatch = _cache
                .Where(kvp => kvp.Key.StartsWith(normalizedName) || normalizedName.StartsWith(kvp.Key))
                .OrderByDescending(kvp => kvp.Value.UsageCount)
                .FirstOrDefault();

            // A default struct from FirstOrDefault has a null key, and that marks no match.
            if (prefixMatch.Key != null && prefixMatch.Value != null)
            {
                var matchedEntry = prefixMatch.Value with
                {
                    Confidence = Math.Max(0.70m, prefixMatch.Value.Confidence - 0.10m)
                };
                _logger.LogDebug("[Cache] Prefix match for '{Payee}' -> {Category} (via '{Match}')",
                    payeeName, matchedEntry.CategoryName, prefixMatch.Key);
                return matchedEntry;
            }
        }

        return null;
    }

    /// <inheritdoc />
    public void AddMapping(string payeeName, Guid categoryId, string categoryName, string? categoryPath, BusinessType businessType)
    {
        if (string.IsNullOrWhiteSpace(payeeName))
            return;

        var normalizedName = NormalizePayeeName(payeeName);

        var entry = new PayeeCategoryCacheEntry(
            categoryId,
            categoryName,
            categoryPath,
            businessType,
            0.95m,
            1);

        // A new name starts with a usage count of 1. An existing name takes the new category
        // and has its count raised.
        _cache.AddOrUpdate(normalizedName, entry, (_, existing) =>
            entry with { UsageCount = existing.UsageCount + 1 });

        _logger.LogDebug("[Cache] Added/updated mapping: '{Payee}' -> {Category}", payeeName, categoryName);
    }

    /// <inheritdoc />
    public void Invalidate()
    {
        // Clearing the loaded flag makes the next WarmCacheAsync reload, even if the 10-minute
        // window has not run out.
        _isLoaded = false;
        _cache.Clear();
        _categoryLookup = null;
        _logger.LogDebug("[Cache] Invalidated");
    }

    /// <summary>
    /// Normalize payee name for consistent matching.
    /// Delegates to PayeeMaster.NormalizeName.
    /// </summary>
    private static string NormalizePayeeName(string payeeName) => PayeeMaster.NormalizeName(payeeName);
}
