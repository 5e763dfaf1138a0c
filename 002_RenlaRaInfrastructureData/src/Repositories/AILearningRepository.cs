using System.Collections.Concurrent;
using System.Text.Json;
using RenlaRa.Application.AI.DTOs;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Domain.Transactions;
using Microsoft.Extensions.Logging;

namespace RenlaRa.Infrastructure.Data.Repositories;

// Persists learned payee→category mappings to a JSON file in
// %AppData%/RenlaRa/ai-learning.json.

/// <summary>
/// File-based AI learning repository. Loads its cache into memory
/// at construction, persists to JSON on every write (with debounce).
/// </summary>
public class AILearningRepository : IAILearningRepository, IDisposable
{
    // On-disk JSON shape. Kept as a simple DTO for stable serialisation.
    private class LearnedCategorizationEntry
    {
        public string NormalizedPayee { get; set; } = string.Empty;
        public Guid CategoryId { get; set; }
        public BusinessType BusinessType { get; set; }
        public decimal Confidence { get; set; }
        public int LearnCount { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime LastLearnedAt { get; set; }

        // Mapping to the DTO that the rest of the app uses.
        public LearnedCategorization ToDto()
        {
            return new LearnedCategorization
            {
                NormalizedPayee = NormalizedPayee,
                CategoryId = new CategoryId(CategoryId),
                BusinessType = BusinessType,
                Confidence = Confidence,
                LearnCount = LearnCount,
                CreatedAt = CreatedAt,
                LastLearnedAt = LastLearnedAt
            };
        }
    }

    // Payee description entry for cached descriptions
    private class PayeeDescriptionEntry
    {
        public string NormalizedPayee { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public DateTime CreatedAt { get; set; }
        public DateTime LastAccessedAt { get; set; }
    }

    // JSON options: camelCase property names for readability on disk.
    private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    };

    private readonly string _dataFilePath;
    private readonly string _descriptionsFilePath;
    private readonly ILogger<AILearningRepository> _logger;
    private readonly ConcurrentDictionary<string, LearnedCategorizationEntry> _cache;
    private readonly ConcurrentDictionary<string, PayeeDescriptionEntry> _descriptionCache;
    private readonly SemaphoreSlim _saveLock = new SemaphoreSlim(1, 1);
    private readonly Timer _saveDebounceTimer;
    private bool _isDirty;
    private bool _descriptionsAreDirty;
    private bool _disposed;

    /// <summary>
    /// Initialises the repository, loading existing data from disk.
    /// </summary>
    public AILearningRepository(ILogger<AILearningRepository> logger)
    {
        _logger = logger;
        // Payee keys match case-insensitively, so "ACME" and "acme" share one entry in both caches
        // and in the files they are saved to.
        _cache = new ConcurrentDictionary<string, LearnedCategorizationEntry>(StringComparer.OrdinalIgnoreCase);
        _descriptionCache = new ConcurrentDictionary<string, PayeeDescriptionEntry>(StringComparer.OrdinalIgnoreCase);

        // Store file in AppData so it survives app updates and stays per-user
        var appData = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "RenlaRa");
        Directory.CreateDirectory(appData);

        _dataFilePath = Path.Combine(appData, "ai-learning.json");
        _descriptionsFilePath = Path.Combine(appData, "payee-descriptions.json");

        // Load existing file (if any) into the in-memory cache
        LoadFromFile();
        LoadDescriptionsFromFile();

        // Debounce timer: coalesces bursts of learning writes into one save
        _saveDebounceTimer = new Timer(_ => SaveToFileDebounced(), null, Timeout.Infinite, Timeout.Infinite);
    }

    public Task<LearnedCategorization?> GetByPayeeAsync(string normalizedPayee, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(normalizedPayee))
            return Task.FromResult<LearnedCategorization?>(null);

        return _cache.TryGetValue(normalizedPayee, out var entry)
            ? Task.FromResult<LearnedCategorization?>(entry.ToDto())
            : Task.FromResult<LearnedCategorization?>(null);
    }

    public Task RecordLearningAsync(string normalizedPayee, CategoryId categoryId, BusinessType businessType, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(normalizedPayee))
            return Task.CompletedTask;

        var now = DateTime.UtcNow;

        // Upsert: if this payee was already learned, increment its count;
        // otherwise create a fresh entry starting at 70% confidence.
        _cache.AddOrUpdate(
            normalizedPayee,
            _ => new LearnedCategorizationEntry
            {
                NormalizedPayee = normalizedPayee,
                CategoryId = categoryId.Value,
                BusinessType = businessType,
                LearnCount = 1,
                Confidence = 0.70m,
                CreatedAt = now,
                LastLearnedAt = now
            },
            (_, existing) =>
            {
                existing.CategoryId = categoryId.Value;
                existing.BusinessType = businessType;
                // LearnCount keeps climbing past 3, but confidence caps at 0.95 from the third
                // confirmation on. For example, the first pick gives 0.70, the second 0.85, and
                // the third and later ones 0.95. Picking a different category still counts as a
                // confirmation, so the count is not reset.
                existing.LearnCount++;
                existing.LastLearnedAt = now;
                // Confidence grows with repeated confirmation
                existing.Confidence = existing.LearnCount switch
                {
                    1 => 0.70m,
                    2 => 0.85m,
                    _ => 0.95m
                };
                return existing;
            });

        // Set the flag before scheduling, so the timer callback sees pending work when it fires.
        _isDirty = true;
        ScheduleSave();

        _logger.LogDebug("Recorded learning for '{Payee}' -> Category {CategoryId}, Confidence now {Confidence}", 
            normalizedPayee,
            categoryId.Value,
            _cache.TryGetValue(normalizedPayee, out var e) ? e.Confidence : 0m);

        return Task.CompletedTask;
    }

    public Task<IEnumerable<LearnedCategorization>> GetAllAsync(CancellationToken ct = default)
    {
        // ToList snapshots the values, so callers get a stable list while writes continue.
        return Task.FromResult<IEnumerable<LearnedCategorization>>(_cache.Values.Select(e => e.ToDto()).ToList());
    }

    public Task DeleteAsync(string normalizedPayee, CancellationToken ct = default)
    {
        // Removing an absent payee does nothing and schedules no save.
        if (_cache.TryRemove(normalizedPayee, out _))
        {
            _isDirty = true;
            ScheduleSave();
            _logger.LogDebug("Deleted learning for '{Payee}'", normalizedPayee);
        }
        return Task.CompletedTask;
    }

    // ---------------------------------------------------------
    // Payee Description Cache Methods
    // ---------------------------------------------------------

    public Task<string?> GetPayeeDescriptionAsync(string normalizedPayee, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(normalizedPayee))
            return Task.FromResult<string?>(null);

        if (_descriptionCache.TryGetValue(normalizedPayee, out var entry))
        {
            // Update last accessed time
            entry.LastAccessedAt = DateTime.UtcNow;
            return Task.FromResult<string?>(entry.Description);
        }

        return Task.FromResult<string?>(null);
    }

    public Task SetPayeeDescriptionAsync(string normalizedPayee, string description, CancellationToken ct = default)
    {
        // A blank description is ignored instead of clearing an existing one.
        if (string.IsNullOrWhiteSpace(normalizedPayee) || string.IsNullOrWhiteSpace(description))
            return Task.CompletedTask;

        var now = DateTime.UtcNow;

        _descriptionCache.AddOrUpdate(
            normalizedPayee,
            _ => new PayeeDescriptionEntry
            {
                NormalizedPayee = normalizedPayee,
                Description = description,
                CreatedAt = now,
                LastAccessedAt = now
            },
            (_, existing) =>
            {
                existing.Description = description;
                existing.LastAccessedAt = now;
                return existing;
            });

        _descriptionsAreDirty = true;
        ScheduleSave();

        _logger.LogDebug("Cached description for '{Payee}': {Description}", normalizedPayee, description);

        return Task.CompletedTask;
    }

    // ---------------------------------------------------------
    // Persistence helpers
    // ---------------------------------------------------------

    private void LoadFromFile()
    {
        try
        {
            if (!File.Exists(_dataFilePath))
            {
                _logger.LogDebug("AI learning file not found, starting fresh: {Path}", _dataFilePath);
                return;
            }

            var json = File.ReadAllText(_dataFilePath);
            var entries = JsonSerializer.Deserialize<List<LearnedCategorizationEntry>>(json, JsonOptions);

            if (entries != null)
            {
                foreach (var entry in entries)
                {
                    // Indexer assignment lets a later duplicate payee in the file overwrite an
                    // earlier one, so Count in the log can exceed the cache size.
                    _cache[entry.NormalizedPayee] = entry;
                }
                _logger.LogInformation("Loaded {Count} learned categorizations from file", entries.Count);
            }
        }
        catch (Exception ex)
        {
            // Corrupt or unreadable file: start fresh rather than crash the app
            _logger.LogWarning(ex, "Failed to load AI learning file, starting fresh");
        }
    }

    private void LoadDescriptionsFromFile()
    {
        try
        {
            if (!File.Exists(_descriptionsFilePath))
            {
                _logger.LogDebug("Payee descriptions file not found, starting fresh: {Path}", _descriptionsFilePath);
                return;
            }

            var json = File.ReadAllText(_descriptionsFilePath);
            var entries = JsonSerializer.Deserialize<List<PayeeDescriptionEntry>>(json, JsonOptions);

            if (entries != null)
            {
                foreach (var entry in entries)
                {
                    _descriptionCache[entry.NormalizedPayee] = entry;
                }
                _logger.LogInformation("Loaded {Count} payee descriptions from file", entries.Count);
            }
        }
        catch (Exception ex)
        {
            // Corrupt or unreadable file: start fresh rather than crash the app
            _logger.LogWarning(ex, "Failed to load payee descriptions file, starting fresh");
        }
    }

    // Debounce: (re)start a 2-second timer on each write. The save only runs
    // once writes stop for 2 seconds, which keeps disk I/O light during bursts.
    private void ScheduleSave()
    {
        // Each call pushes the due time 2000 ms further, so a steady stream of writes keeps
        // deferring the save.
        _saveDebounceTimer.Change(2000, Timeout.Infinite);
    }

    // Timer callback: only persists if there are actually pending changes.
    private async void SaveToFileDebounced()
    {
        if (_disposed)
            return;

        // The two files are saved one after another, each taking the shared lock separately.
        if (_isDirty)
            await SaveToFileAsync();

        if (_descriptionsAreDirty)
            await SaveDescriptionsToFileAsync();
    }

    private async Task SaveToFileAsync()
    {
        if (!_isDirty)
            return;

        // Single-writer guard so two saves can never overlap on the same file.
        await _saveLock.WaitAsync();
        try
        {
            // Another save may have finished while this one waited, leaving nothing to write.
            if (!_isDirty) // Double-check after acquiring the lock
                return;

            // The flag is cleared before the snapshot, so a write arriving during the save sets it
            // again. A failed write restores it, so the next save or Dispose retries.
            _isDirty = false;

            // ToList snapshots the values before serialising, so concurrent inserts cannot change
            // the collection during enumeration.
            var entries = _cache.Values.ToList();
            var json = JsonSerializer.Serialize(entries, JsonOptions);
            await File.WriteAllTextAsync(_dataFilePath, json);

            _logger.LogDebug("Saved {Count} learned categorizations to file", entries.Count);
        }
        catch (Exception ex)
        {
            _isDirty = true;
            _logger.LogError(ex, "Failed to save AI learning file");
        }
        finally
        {
            _saveLock.Release();
        }
    }

    private async Task SaveDescriptionsToFileAsync()
    {
        if (!_descriptionsAreDirty)
            return;

        await _saveLock.WaitAsync();
        try
        {
            if (!_descriptionsAreDirty) // Double-check after acquiring the lock
                return;

            _descriptionsAreDirty = false;

            var entries = _descriptionCache.Values.ToList();
            var json = JsonSerializer.Serialize(entries, JsonOptions);
            await File.WriteAllTextAsync(_descriptionsFilePath, json);

            _logger.LogDebug("Saved {Count} payee descriptions to file", entries.Count);
        }
        catch (Exception ex)
        {
            _descriptionsAreDirty = true;
            _logger.LogError(ex, "Failed to save payee descriptions file");
        }
        finally
        {
            _saveLock.Release();
        }
    }

    /// <summary>
    /// Disposes the repository cleanly. Writes any pending data before shutdown
    /// to ensure the user's learning is never lost, even if a debounce timer is in flight.
    /// </summary>
    public void Dispose()
    {
        // Dispose runs at most once. A second call returns before touching the already-disposed
        // semaphore.
        if (_disposed)
            return;

        // Setting this first makes a timer callback that fires during shutdown return without
        // saving.
        _disposed = true;

        // Force a final synchronous save if there are pending writes.
        // Blocking is acceptable here — dispose only runs at app shutdown.
        _saveLock.Wait();
        try
        {
            if (_isDirty)
            {
                var entries = _cache.Values.ToList();
                var json = JsonSerializer.Serialize(entries, JsonOptions);
                // This synchronous write mirrors SaveToFileAsync, so a format change must be made
                // in both places.
                File.WriteAllText(_dataFilePath, json);
                _logger.LogDebug("Saved {Count} learned categorizations on dispose", entries.Count);
            }
            if (_descriptionsAreDirty)
            {
                var entries = _descriptionCache.Values.ToList();
                var json = JsonSerializer.Serialize(entries, JsonOptions);
                File.WriteAllText(_descriptionsFilePath, json);
                _logger.LogDebug("Saved {Count} payee descriptions on dispose", entries.Count);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to save AI files on dispose");
        }
        finally
        {
            _saveLock.Release();
        }

        // Stop the debounce timer and release the SemaphoreSlim
        _saveDebounceTimer.Dispose();
        // The lock is disposed after the timer, so a callback that passed the _disposed check
        // could still hit a disposed semaphore.
        _saveLock.Dispose();
    }
}
