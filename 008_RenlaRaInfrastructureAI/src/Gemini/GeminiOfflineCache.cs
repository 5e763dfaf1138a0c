/*
 * Caches Gemini responses as indented JSON files in a folder under the system temp directory,
 * keyed by a hash of the system and user prompts. SaveResponse writes an entry only when
 * SaveResponses is set, and TryGetCachedResponse reads one only when IsOfflineMode is set. The two
 * flags are independent, so a caller can record without replaying or replay without recording.
 * Both methods get the file name from GenerateCacheKey, which is what links a saved entry to a
 * later lookup. Read and write failures are logged as warnings, not thrown.
 */
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Interfaces;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace RenlaRa.Infrastructure.AI.Gemini;

/// <summary>
/// Production implementation of Gemini offline cache.
/// Stores responses in a local cache directory for reuse without API calls.
/// </summary>
public class GeminiOfflineCache : IGeminiOfflineCache
{
    private readonly ILogger<GeminiOfflineCache> _logger;
    private readonly string _cachePath;
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true
    };

    public GeminiOfflineCache(ILogger<GeminiOfflineCache> logger)
    {
        _logger = logger;
        _cachePath = Path.Combine(Path.GetTempPath(), "RenlaRa", "GeminiCache");
    }

    public bool IsOfflineMode { get; set; }
    public bool SaveResponses { get; set; }
    public string CachePath => _cachePath;

    public bool TryGetCachedResponse(string systemPrompt, string userPrompt, out string response)
    {
        // Set before the first return so the caller gets an empty string on every miss, including
        // when offline mode is off.
        response = string.Empty;

        if (!IsOfflineMode)
            return false;

        var cacheKey = GenerateCacheKey(systemPrompt, userPrompt);
        var cacheFile = Path.Combine(_cachePath, $"{cacheKey}.json");

        if (!File.Exists(cacheFile))
        {
            _logger.LogDebug("No cached response found for key: {Key}", cacheKey);
            return false;
        }

        try
        {
            var json = File.ReadAllText(cacheFile);
            var entry = JsonSerializer.Deserialize<GeminiCacheEntry>(json, JsonOptions);

            // A file holding the JSON literal null deserializes to null and falls through to a
            // miss.
            if (entry != null)
            {
                response = entry.Response;
                _logger.LogInformation("Using cached Gemini response (cached on {CachedAt})", entry.CachedAt);
                return true;
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to read cached response: {File}", cacheFile);
        }

        return false;
    }

    public void SaveResponse(string systemPrompt, string userPrompt, string response)
    {
        if (!SaveResponses)
            return;

        var cacheKey = GenerateCacheKey(systemPrompt, userPrompt);
        var cacheFile = Path.Combine(_cachePath, $"{cacheKey}.json");

        try
        {
            // Creates the folder on the first save; lookups never create it, and a missing folder
            // simply gives a File.Exists miss.
            Directory.CreateDirectory(_cachePath);

            var entry = new GeminiCacheEntry
            {
                CacheKey = cacheKey,
                SystemPrompt = systemPrompt,
                UserPrompt = userPrompt,
                Response = response,
                CachedAt = DateTime.UtcNow
            };

            var json = JsonSerializer.Serialize(entry, JsonOptions);
            File.WriteAllText(cacheFile, json);

            _logger.LogInformation("Saved Gemini response to cache: {File}", cacheFile);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to save response to cache: {File}", cacheFile);
        }
    }

    private static string GenerateCacheKey(string systemPrompt, string userPrompt)
    {
        var combined = systemPrompt + "|" + userPrompt;
        var hash = SHA256.HashData(Encoding.UTF8.GetBytes(combined));
        // Keeps the first 16 hex characters, which are the first 8 of the 32 hash bytes. Any
        // change to either prompt, even whitespace, gives a different file.
        return Convert.ToHexString(hash)[..16];
    }
}

internal class GeminiCacheEntry
{
    public string CacheKey { get; set; } = string.Empty;
    public string SystemPrompt { get; set; } = string.Empty;
    public string UserPrompt { get; set; } = string.Empty;
    public string Response { get; set; } = string.Empty;
    public DateTime CachedAt { get; set; }
}
