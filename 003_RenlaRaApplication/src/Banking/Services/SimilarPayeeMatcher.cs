using Microsoft.Extensions.Logging;
using RenlaRa.Application.Banking.DTOs;
using RenlaRa.Domain.Categorization;

namespace RenlaRa.Application.Banking.Services;

/// <summary>
/// Service for finding payees with similar names to prevent duplicates.
/// Uses multiple fuzzy matching algorithms to identify potential duplicates.
/// </summary>
public class SimilarPayeeMatcher : ISimilarPayeeMatcher
{
    private readonly IPayeeMasterRepository _payeeMasterRepository;
    private readonly ILogger<SimilarPayeeMatcher> _logger;

    /// <summary>
    /// Minimum similarity threshold (0.0 to 1.0) for considering payees similar.
    /// </summary>
    private static readonly decimal MinSimilarityThreshold = 0.5m;

    public SimilarPayeeMatcher(
        IPayeeMasterRepository payeeMasterRepository,
        ILogger<SimilarPayeeMatcher> logger)
    {
        _payeeMasterRepository = payeeMasterRepository;
        _logger = logger;
    }

    /// <summary>
    /// Finds payees similar to the given name using multiple fuzzy matching strategies.
    /// </summary>
    /// <param name="payeeName">The payee name to match against.</param>
    /// <param name="accountId">Optional account ID; not used in matching.</param>
    /// <param name="maxResults">Maximum number of similar payees to return.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>List of similar payees ordered by similarity score (highest first).</returns>
    public async Task<IReadOnlyList<SimilarPayeeMatch>> FindSimilarPayeesAsync(
        string payeeName,
        Guid? accountId = null,
        int maxResults = 5,
        CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(payeeName))
        {
            return Array.Empty<SimilarPayeeMatch>();
        }

        // The search text is normalized with the same routine used for PayeeMaster.NormalizedName,
        // so both sides are compared in the same form.
        var normalizedSearch = PayeeMaster.NormalizeName(payeeName);

        _logger.LogDebug(
            "Finding similar payees for '{PayeeName}' (normalized: '{Normalized}')",
            payeeName, normalizedSearch);

        // Get all payees for comparison (OK for small-medium datasets)
        var allPayees = (await _payeeMasterRepository.GetWithDefaultCategoryAsync(ct)).ToList();

        _logger.LogDebug("Searching {Count} payees for similar matches", allPayees.Count);

        var matches = new List<(PayeeMaster Payee, decimal Score)>();

        foreach (var payee in allPayees)
        {
            // Cancellation is checked for each payee because the scoring loop is CPU-bound and
            // runs over every payee.
            ct.ThrowIfCancellationRequested();

            // Calculate similarity score using multiple algorithms
            var score = CalculateSimilarity(normalizedSearch, payee.NormalizedName);

            // Also check patterns
            if (score < MinSimilarityThreshold && payee.Patterns.Count > 0)
            {
                // Check if search matches any pattern better
                foreach (var pattern in payee.Patterns)
                {
                    var patternScore = CalculateSimilarity(normalizedSearch, pattern.NormalizedPattern);
                    if (patternScore > score)
                    {
                        score = patternScore;
                    }
                }
            }

            if (score >= MinSimilarityThreshold)
            {
                // Every score that passes the threshold is kept before sorting, so the whole payee
                // list is scored on each call.
                matches.Add((payee, score));
            }
        }

        // Sort by score descending, then by usage count (more used = more likely correct)
        var sortedMatches = matches
            .OrderByDescending(m => m.Score)
            .ThenByDescending(m => m.Payee.UsageCount)
            .Take(maxResults)
            .Select(m => new SimilarPayeeMatch
            {
                PayeeName = m.Payee.Name,
                NormalizedName = m.Payee.NormalizedName,
                CategoryId = m.Payee.DefaultCategoryId?.Value,
                SimilarityScore = m.Score,
                TransactionCount = m.Payee.UsageCount,
                LastSeen = m.Payee.LastUsedAt.HasValue
                    ? DateOnly.FromDateTime(m.Payee.LastUsedAt.Value)
                    : null
            })
            .ToList();

        _logger.LogDebug(
            "Found {Count} similar payees above threshold {Threshold}",
            sortedMatches.Count, MinSimilarityThreshold);

        return sortedMatches;
    }

    /// <summary>
    /// Calculates named similarity between two names using multiple algorithms.
    /// Returns a score from 0.0 (no match) to 1.0 (exact match).
    /// </summary>
    public decimal CalculateSimilarity(string name1, string name2)
    {
        // Empty or whitespace input scores 0 and never 1, even when both sides are empty.
        if (string.IsNullOrWhiteSpace(name1) || string.IsNullOrWhiteSpace(name2))
        {
            return 0m;
        }

        // Normalize for comparison (already done but make sure)
        var n1 = name1.ToLowerInvariant().Trim();
        var n2 = name2.ToLowerInvariant().Trim();

        // Exact match
        if (n1 == n2)
        {
            return 1.0m;
        }

        // Check if one contains the other
        if (n1.Contains(n2) || n2.Contains(n1))
        {
            // Longer match = higher score
            var shorter = n1.Length < n2.Length ? n1 : n2;
            var longer = n1.Length < n2.Length ? n2 : n1;
            // Scales by the length ratio and caps at 0.9, so containment never ties an exact
            // match. The score is raised to at least the similarity threshold, so "amazon" in
            // "amazon prime" is still reported as similar.
            return Math.Max(MinSimilarityThreshold, (decimal)shorter.Length / longer.Length * 0.9m);
        }

        // Word-based comparison - check if they have significant words in common
        var wordScore = CalculateWordSimilarity(n1, n2);

        // Levenshtein-based similarity
        var levenshteinScore = CalculateLevenshteinSimilarity(n1, n2);

        // Weighted combination
        var combinedScore = (wordScore * 0.7m) + (levenshteinScore * 0.3m);

        // Boost towards the stronger of the two scores
        combinedScore = Math.Max(combinedScore, Math.Max(wordScore, levenshteinScore) * 0.8m);

        return combinedScore;
    }

    /// <summary>
    /// Calculates word-based similarity by comparing common significant words.
    /// </summary>
    private static decimal CalculateWordSimilarity(string name1, string name2)
    {
        var words1 = ExtractWords(name1);
        var words2 = ExtractWords(name2);

        if (words1.Count == 0 || words2.Count == 0)
        {
            return 0m;
        }

        var commonWords = words1.Intersect(words2, StringComparer.OrdinalIgnoreCase).Count();
        var totalWords = words1.Union(words2, StringComparer.OrdinalIgnoreCase).Count();

        // Both sets are non-empty here, so the union is never empty. This is only a defensive
        // check.
        if (totalWords == 0)
        {
            return 0m;
        }

        // Jaccard index over significant words. For {"joe","coffee"} vs {"joe","pizza"} it is 1/3.
        return (decimal)commonWords / totalWords;
    }

    /// <summary>
    /// Extracts significant words from a name, removing common stopwords.
    /// </summary>
    private static HashSet<string> ExtractWords(string name)
    {
        // Split on common separators
        var words = name.Split(new[] { ' ', '-', '_', '.', ',', '&', '/', '\\', '*', '#' },
            StringSplitOptions.RemoveEmptyEntries);

        // Remove short words and common stopwords
        var stopWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "the", "and", "inc", "llc", "ltd", "co", "corp", "corporation", "company",
            "services", "service", "store", "stores"
        };

        // Words shorter than 2 characters and stopwords are dropped, so names made only of those
        // words produce an empty set and a word score of 0.
        return words
            .Where(w => w.Length >= 2 && !stopWords.Contains(w))
            .Select(w => w.ToLowerInvariant())
            .ToHashSet();
    }

    /// <summary>
    /// Calculates similarity using Levenshtein distance.
    /// Returns a score from 0.0 to 1.0 where 1.0 is exact match.
    /// </summary>
    private static decimal CalculateLevenshteinSimilarity(string s1, string s2)
    {
        var distance = LevenshteinDistance(s1, s2);
        var maxLen = Math.Max(s1.Length, s2.Length);

        // Both strings are non-blank when reached from CalculateSimilarity. This branch only
        // matters for direct calls.
        if (maxLen == 0)
        {
            return 1.0m;
        }

        // Normalizes the distance by the longer length, so "walmrt" vs "walmart" gives 1 - 1/7 ≈
        // 0.857.
        return 1.0m - ((decimal)distance / maxLen);
    }

    /// <summary>
    /// Calculates the Levenshtein distance (edit distance) between two strings.
    /// </summary>
    private static int LevenshteinDistance(string s1, string s2)
    {
        var m = s1.Length;
        var n = s2.Length;

        // Uses only one row of n+1 ints instead of the full (m+1)x(n+1) matrix. For "kitten" and
        // "sitting" the result is 3.
        var dp = new int[n + 1];

        // The first row holds the cost of building each prefix of s2 from an empty s1.
        for (int i = 0; i <= n; i++)
            dp[i] = i;

        for (int i = 1; i <= m; i++)
        {
            var prev = dp[0];
            dp[0] = i;
            for (int j = 1; j <= n; j++)
            {
                // Rolling single-row DP: temp saves the old dp[j] (the diagonal cell for the next
                // column) before it is overwritten.
                var temp = dp[j];
                var cost = s1[i - 1] == s2[j - 1] ? 0 : 1;
                // Deletion, insertion, or substitution/match. prev holds dp[i-1][j-1]; dp[j] still
                // holds the row above.
                dp[j] = Math.Min(Math.Min(dp[j - 1] + 1, dp[j] + 1), prev + cost);
                prev = temp;
            }
        }

        return dp[n];
    }
}
