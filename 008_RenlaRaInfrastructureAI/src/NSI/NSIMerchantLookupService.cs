/*
 * Resolves a payee string to a merchant entry from an in-memory index built from INSIDataService,
 * and assigns a confidence that depends on how the match was made. RebuildIndexAsync must finish
 * with at least one merchant before Lookup returns anything. It builds an exact-name dictionary,
 * an alias dictionary and a sorted list of all names, then swaps them in while holding a
 * semaphore. Lookup normalizes the payee, then tries an exact name (0.95), an alias (0.92), the
 * longest word-bounded prefix (0.85), and optionally an edit-distance fuzzy match (0.70 to 0.80),
 * stopping at the first hit. Each outcome, including a miss, is recorded to the optional audit
 * logger with its elapsed time.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using RenlaRa.Application.AI.DTOs;
using RenlaRa.Application.AI.Interfaces;

namespace RenlaRa.Infrastructure.AI.NSI;

public class NSIMerchantLookupService : INSIMerchantLookupService
{
    private readonly INSIDataService _dataService;
    private readonly NSISettings _settings;
    private readonly ILogger<NSIMerchantLookupService> _logger;
    private readonly ICategoryAuditLogger? _auditLogger;
    /// <summary>
    /// Serializes rebuilds only; Lookup reads the index fields without taking this lock.
    /// </summary>
    private readonly SemaphoreSlim _indexLock = new(1, 1);

    /// <summary>
    /// Replaced wholesale by reference on each rebuild rather than edited in place.
    /// </summary>
    private ConcurrentDictionary<string, NSIMerchantEntry> _exactMatchIndex = new();
    private ConcurrentDictionary<string, NSIMerchantEntry> _aliasIndex = new();
    /// <summary>
    /// Holds every primary name plus every accepted alias, sorted ordinally. Prefix and fuzzy
    /// matching both scan it linearly.
    /// </summary>
    private List<(string Name, NSIMerchantEntry Entry)> _sortedNames = new();
    private bool _isReady;
    
    /// <summary>
    /// Names shorter than 7 characters can never prefix-match. For example, "cafe" cannot claim
    /// "cafe downtown", but "bluebird" can claim "bluebird store".
    /// </summary>
    private const int MinPrefixLength = 7;
    
    private static readonly decimal ExactMatchConfidence = 0.95m;
    private static readonly decimal AliasMatchConfidence = 0.92m;
    private static readonly decimal PrefixMatchConfidence = 0.85m;
    /// <summary>
    /// Fuzzy confidence is scaled linearly from the similarity score into the range between this
    /// value and FuzzyMatchMaxConfidence.
    /// </summary>
    private static readonly decimal FuzzyMatchMinConfidence = 0.70m;
    private static readonly decimal FuzzyMatchMaxConfidence = 0.80m;

    public NSIMerchantLookupService(
        INSIDataService dataService,
        IOptions<NSISettings> settings,
        ILogger<NSIMerchantLookupService> logger,
        ICategoryAuditLogger? auditLogger = null)
    {
        _dataService = dataService;
        _settings = settings.Value;
        _logger = logger;
        _auditLogger = auditLogger;
    }

    public bool IsReady => _isReady;

    public NSIMerchantLookupResult? Lookup(string payeeName)
    {
        // Started before any checks, so the elapsed time in the audit entries also covers
        // normalization.
        var sw = Stopwatch.StartNew();

        if (!_isReady || string.IsNullOrWhiteSpace(payeeName))
        {
            return null;
        }

        var normalized = NormalizeName(payeeName);

        // A name made only of a trailing number, such as "#1234", or only of stripped punctuation
        // such as "...", normalizes to empty and gets no lookup.
        if (string.IsNullOrEmpty(normalized))
        {
            return null;
        }


        _auditLogger?.LogDataTransformation(
            "NSI PayeeName Normalization",
            payeeName,
            normalized);

        if (_exactMatchIndex.TryGetValue(normalized, out var exactMatch))
        {
            sw.Stop();
            _logger.LogDebug("[NSI] Exact match: '{Payee}' -> '{Brand}'", payeeName, exactMatch.DisplayName);
            
            _auditLogger?.LogNSILookup(
                payeeName, 
                normalized, 
                true, 
                exactMatch.DisplayName, 
                "Exact", 
                ExactMatchConfidence, 
                exactMatch.TaxCategory, 
                sw.Elapsed);

            return new NSIMerchantLookupResult
            {
                Merchant = exactMatch,
                Confidence = ExactMatchConfidence,
                MatchType = NSIMatchType.Exact,
                MatchedText = payeeName
            };
        }

        // An alias hit carries the lower 0.92 confidence but is reported with match type Exact.
        if (_aliasIndex.TryGetValue(normalized, out var aliasMatch))
        {
            sw.Stop();
            _logger.LogDebug("[NSI] Alias match: '{Payee}' -> '{Brand}'", payeeName, aliasMatch.DisplayName);
            
            _auditLogger?.LogNSILookup(
                payeeName, 
                normalized, 
                true, 
                aliasMatch.DisplayName, 
                "Alias", 
                AliasMatchConfidence, 
                aliasMatch.TaxCategory, 
                sw.Elapsed);

            return new NSIMerchantLookupResult
            {
                Merchant = aliasMatch,
                Confidence = AliasMatchConfidence,
                MatchType = NSIMatchType.Exact,
                MatchedText = payeeName
            };
        }

        // On a hit, the prefix and fuzzy helpers stop the stopwatch and write their own audit
        // entry.
        var prefixResult = TryPrefixMatch(normalized, payeeName, sw);
        if (prefixResult != null)
        {
            return prefixResult;
        }

        // Each fuzzy attempt computes an edit distance against every indexed name of 4 or more
        // characters, so it is the costliest step.
        if (_settings.EnableFuzzyMatching)
        {
            var fuzzyResult = TryFuzzyMatch(normalized, payeeName, sw);
            if (fuzzyResult != null)
            {
                return fuzzyResult;
            }
        }

        sw.Stop();
        _logger.LogDebug("[NSI] No match found for '{Payee}'", payeeName);

        _auditLogger?.LogNSILookup(
            payeeName,
            normalized,
            false, 
            null, 
            null, 
            0m, 
            null, 
            sw.Elapsed);

        return null;
    }

    public IReadOnlyDictionary<string, NSIMerchantLookupResult?> BatchLookup(IEnumerable<string> payeeNames)
    {
        // Keys are the input strings as given, compared ordinally and case-sensitively.
        var results = new Dictionary<string, NSIMerchantLookupResult?>();

        foreach (var name in payeeNames)
        {
            results[name] = Lookup(name);
        }

        return results;
    }

    public async Task RebuildIndexAsync(CancellationToken ct = default)
    {
        // WaitAsync honors the token; cancelling before the lock is acquired leaves the current
        // index untouched.
        await _indexLock.WaitAsync(ct);
        try
        {
            _logger.LogInformation("[NSI] Rebuilding lookup indexes...");

            var merchants = _dataService.GetAllMerchants();

            // Marks the service not ready but keeps the previous indexes, so Lookup returns null
            // until a later rebuild finds merchants.
            if (merchants.Count == 0)
            {
                _logger.LogWarning("[NSI] No merchants to index");
                _isReady = false;
                return;
            }

            var newExactIndex = new ConcurrentDictionary<string, NSIMerchantEntry>();
            var newAliasIndex = new ConcurrentDictionary<string, NSIMerchantEntry>();
            var newSortedNames = new List<(string Name, NSIMerchantEntry Entry)>();

            // All primary names are gathered first, so an alias can be checked against primary
            // names of merchants that appear later in the list.
            var primaryNames = new HashSet<string>(StringComparer.Ordinal);
            foreach (var merchant in merchants)
            {
                primaryNames.Add(merchant.NormalizedName);
            }

            foreach (var merchant in merchants)
            {
                // For duplicate normalized names, TryAdd keeps the first merchant in the exact
                // index, yet each duplicate still enters the sorted list.
                newExactIndex.TryAdd(merchant.NormalizedName, merchant);
                newSortedNames.Add((merchant.NormalizedName, merchant));

                foreach (var alias in merchant.Aliases)
                {
                    if (string.IsNullOrEmpty(alias))
                    {
                        continue;
                    }

                    // An alias equal to any primary name is dropped so it cannot shadow that
                    // merchant's exact entry. Aliases are compared as stored, without running
                    // NormalizeName.
                    if (primaryNames.Contains(alias))
                    {
                        _logger.LogDebug(
                            "[NSI] Skipping alias '{Alias}' for '{Merchant}' - conflicts with primary entry",
                            alias, merchant.DisplayName);
                        continue;
                    }

                    // The first merchant to claim an alias wins the alias index, but later
                    // claimants still enter the sorted list for prefix and fuzzy matching.
                    newAliasIndex.TryAdd(alias, merchant);
                    newSortedNames.Add((alias, merchant));
                }
            }

            // The ordinal order fixes the scan order, which decides ties: both prefix and fuzzy
            // matching keep the first of equally good candidates.
            newSortedNames.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.Ordinal));

            // The finished collections replace the old ones by reference, so a concurrent Lookup
            // never reads a half-filled dictionary.
            _exactMatchIndex = newExactIndex;
            _aliasIndex = newAliasIndex;
            _sortedNames = newSortedNames;
            _isReady = true;

            _logger.LogInformation(
                "[NSI] Index built: {ExactCount} exact, {AliasCount} aliases, {TotalNames} total names",
                newExactIndex.Count, newAliasIndex.Count, newSortedNames.Count);
        }
        finally
        {
            _indexLock.Release();
        }
    }

    private NSIMerchantLookupResult? TryPrefixMatch(string normalizedPayee, string originalPayee, Stopwatch sw)
    {
        NSIMerchantEntry? bestMatch = null;
        // Starts empty so that any first qualifying name passes the length comparison below.
        var bestMatchName = "";

        foreach (var (name, entry) in _sortedNames)
        {
            if (name.Length < MinPrefixLength)
            {
                continue;
            }

            // Only a strictly longer name can replace the current best, so the longest qualifying
            // name wins and equal-length ties keep the earlier one.
            if (name.Length <= bestMatchName.Length)
            {
                continue;
            }

            if (normalizedPayee.StartsWith(name, StringComparison.Ordinal))
            {
                // The name must end the payee or be followed by whitespace, a digit or '#'. For
                // example, "bluebird cafe" matches "bluebird cafe downtown", but "bluebird" does
                // not match "bluebirds".
                if (normalizedPayee.Length == name.Length ||
                    char.IsWhiteSpace(normalizedPayee[name.Length]) ||
                    char.IsDigit(normalizedPayee[name.Length]) ||
                    normalizedPayee[name.Length] == '#')
                {
                    bestMatch = entry;
                    bestMatchName = name;
                }
            }
        }

        if (bestMatch != null)
        {
            sw.Stop();
            _logger.LogDebug(
                "[NSI] Prefix match: '{Payee}' starts with '{MatchedName}' -> '{Brand}'",
                originalPayee, bestMatchName, bestMatch.DisplayName);

            _auditLogger?.LogNSILookup(
                originalPayee,
                normalizedPayee,
                true, 
                bestMatch.DisplayName, 
                "Prefix", 
                PrefixMatchConfidence, 
                bestMatch.TaxCategory, 
                sw.Elapsed);

            return new NSIMerchantLookupResult
            {
                Merchant = bestMatch,
                Confidence = PrefixMatchConfidence,
                MatchType = NSIMatchType.Prefix,
                MatchedText = originalPayee
            };
        }

        return null;
    }

    private NSIMerchantLookupResult? TryFuzzyMatch(string normalizedPayee, string originalPayee, Stopwatch sw)
    {
        NSIMerchantEntry? bestMatch = null;
        decimal bestSimilarity = 0;

        foreach (var (name, entry) in _sortedNames)
        {
            // Names under 4 characters are never fuzzy candidates.
            if (name.Length < 4)
            {
                continue;
            }

            var similarity = CalculateSimilarity(normalizedPayee, name);
            
            // A candidate must reach the threshold and strictly beat the best so far, so the
            // earliest of equally similar names is kept.
            if (similarity >= (double)_settings.FuzzyMatchThreshold && similarity > (double)bestSimilarity)
            {
                bestMatch = entry;
                bestSimilarity = (decimal)similarity;
            }
        }

        if (bestMatch != null)
        {
            sw.Stop();

            // Linear rescale from [threshold, 1] onto [0.70, 0.80]. For example, with threshold
            // 0.85 and similarity 0.925, the result is 0.70 + 0.075 / 0.15 × 0.10 = 0.75, and a
            // similarity of 1.0 gives 0.80.
            var confidence = FuzzyMatchMinConfidence +
                (bestSimilarity - _settings.FuzzyMatchThreshold) /
                (1.0m - _settings.FuzzyMatchThreshold) *
                (FuzzyMatchMaxConfidence - FuzzyMatchMinConfidence);

            _logger.LogDebug(
                "[NSI] Fuzzy match: '{Payee}' ~ '{Brand}' (similarity: {Similarity:P0})",
                originalPayee, bestMatch.DisplayName, bestSimilarity);

            _auditLogger?.LogNSILookup(
                originalPayee,
                normalizedPayee,
                true, 
                bestMatch.DisplayName,
                $"Fuzzy ({bestSimilarity:P0})", 
                Math.Min(confidence, FuzzyMatchMaxConfidence), 
                bestMatch.TaxCategory, 
                sw.Elapsed);

            // The Min cap keeps the reported confidence at or below 0.80.
            return new NSIMerchantLookupResult
            {
                Merchant = bestMatch,
                Confidence = Math.Min(confidence, FuzzyMatchMaxConfidence),
                MatchType = NSIMatchType.Fuzzy,
                MatchedText = originalPayee
            };
        }

        return null;
    }

    /// <summary>
    /// Returns 1 minus the edit distance divided by the longer length. For example, "mapleshop"
    /// versus "mapleshp" has distance 1 and maximum length 9, giving about 0.889, which clears the
    /// default 0.85 threshold.
    /// </summary>
    private static double CalculateSimilarity(string s1, string s2)
    {
        if (string.IsNullOrEmpty(s1) || string.IsNullOrEmpty(s2))
        {
            return 0;
        }

        if (s1 == s2)
        {
            return 1;
        }

        var distance = LevenshteinDistance(s1, s2);
        var maxLen = Math.Max(s1.Length, s2.Length);

        return 1.0 - (double)distance / maxLen;
    }

    /// <summary>
    /// Keeps only two rows of the edit-distance table. The rows swap after each pass, so the last
    /// computed row ends up in previous, which is why previous[m] is returned.
    /// </summary>
    private static int LevenshteinDistance(string s1, string s2)
    {
        var n = s1.Length;
        var m = s2.Length;

        if (n == 0) return m;
        if (m == 0) return n;

        var previous = new int[m + 1];
        var current = new int[m + 1];

        for (var j = 0; j <= m; j++)
        {
            previous[j] = j;
        }

        for (var i = 1; i <= n; i++)
        {
            current[0] = i;

            for (var j = 1; j <= m; j++)
            {
                var cost = s1[i - 1] == s2[j - 1] ? 0 : 1;

                // Takes the cheapest of insertion, deletion, and substitution or match.
                current[j] = Math.Min(
                    Math.Min(current[j - 1] + 1, previous[j] + 1),
                    previous[j - 1] + cost);
            }

            (previous, current) = (current, previous);
        }

        return previous[m];
    }

    /// <summary>
    /// Lowercases, strips apostrophes, periods, commas and hyphens, rewrites "&amp;" as "and",
    /// trims, then drops a trailing number. For example, "Maple &amp; Oak Co. 5521" becomes "maple
    /// and oak co".
    /// </summary>
    internal static string NormalizeName(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
            return string.Empty;

        var normalized = name.ToLowerInvariant()
            .Replace("'", "")
            .Replace("'", "")
            .Replace(".", "")
            .Replace(",", "")
            .Replace("-", "")
            .Replace("&", "and")
            .Trim();

        // Only a number at the very end, optionally preceded by '#' and surrounding spaces, is
        // removed; digits inside the name stay.
        normalized = Regex.Replace(normalized, @"\s*#?\d+\s*$", "");

        return normalized;
    }
}
