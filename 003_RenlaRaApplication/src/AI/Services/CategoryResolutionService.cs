using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;
using Microsoft.Extensions.Logging;

namespace RenlaRa.Application.AI.Services;

/// <summary>
/// Service for resolving AI-suggested categories to actual database categories.
/// Handles exact matches, path notation, and fuzzy matching with Jaro-Winkler similarity.
/// </summary>
public class CategoryResolutionService : ICategoryResolutionService
{
    /// <summary>
    /// Fuzzy candidates below this Jaro-Winkler score are discarded; raising it makes steps 3 and 4
    /// return null more often.
    /// </summary>
    private const decimal FuzzyMatchThreshold = 0.85m;
    private readonly ICategoryRepository _categoryRepository;
    private readonly ILogger<CategoryResolutionService> _logger;

    public CategoryResolutionService(
        ICategoryRepository categoryRepository,
        ILogger<CategoryResolutionService> logger)
    {
        _categoryRepository = categoryRepository;
        _logger = logger;
    }

    /// <summary>
    /// Resolves an AI-suggested category name to an actual category in the database.
    /// </summary>
    public async Task<Category?> ResolveCategoryAsync(
        string suggestedCategoryName,
        CancellationToken ct = default)
    {
        // Null, empty or whitespace-only suggestions never reach the repository and resolve to no
        // category.
        if (string.IsNullOrWhiteSpace(suggestedCategoryName))
        {
            return null;
        }

        var trimmedName = suggestedCategoryName.Trim();
        _logger.LogDebug("Resolving category: '{SuggestedName}'", trimmedName);

        // 1. Exact match (fastest)
        var exactMatch = await _categoryRepository.GetByNameAsync(trimmedName, ct);
        if (exactMatch != null)
        {
            _logger.LogDebug("Exact name match found: '{CategoryName}' (ID: {CategoryId})", 
                exactMatch.Name, exactMatch.Id.Value);
            return exactMatch;
        }

        // 2. Try exact full path match, then fallback to leaf match if path contains separator
        if (trimmedName.Contains(':'))
        {
            // Try exact match for the full path first
            var exactPathMatch = await _categoryRepository.GetByPathAsync(trimmedName, ct);
            if (exactPathMatch != null)
            {
                _logger.LogDebug("Path match found: '{CategoryPath}' (ID: {CategoryId})", 
                    trimmedName, exactPathMatch.Id.Value);
                return exactPathMatch;
            }

            // If exact path match failed, try just the leaf name
            var leafIndex = trimmedName.LastIndexOf(':');
            // A trailing separator such as "Food:" leaves no leaf name, so the leaf lookup is
            // skipped and resolution falls through to fuzzy matching.
            if (leafIndex >= 0 && leafIndex < trimmedName.Length - 1)
            {
                // Only the text after the last separator is used, so "A:B:C" looks up "C" by name
                // alone, and any category with that name wins regardless of parent.
                var leafName = trimmedName.Substring(leafIndex + 1).Trim();
                var leafMatch = await _categoryRepository.GetByNameAsync(leafName, ct);
                if (leafMatch != null)
                {
                    _logger.LogDebug("Subcategory name match found: '{CategoryName}' (ID: {CategoryId})", 
                        leafMatch.Name, leafMatch.Id.Value);
                    return leafMatch;
                }
            }
        }

        // 3. Fuzzy matching (Jaro-Winkler similarity)
        var allCategories = await _categoryRepository.GetAllAsync(ct);

        // Score all child categories (categories with a parent)
        var bestMatch = allCategories
            .Where(c => c.ParentId != null)
            .ToList()
            .Select(c => new { Category = c, Similarity = ComputeSimilarity(c.Name, trimmedName) })
            .Where(x => x.Similarity >= FuzzyMatchThreshold)
            .OrderByDescending(x => x.Similarity)
            .FirstOrDefault();

        // Child categories are scored before parents, so a close child spelling beats an equally
        // close parent name.
        if (bestMatch != null)
        {
            _logger.LogDebug("Fuzzy match found: '{CategoryName}' with similarity {Similarity:P0} (ID: {CategoryId})", 
                bestMatch.Category.Name, bestMatch.Similarity, bestMatch.Category.Id.Value);
            return bestMatch.Category;
        }

        // 4. Try parent categories with exact match, then fuzzy match
        var parentCategories = allCategories.Where(c => c.ParentId == null).ToList();

        // First try exact match with parent categories
        var parentExactMatch = parentCategories
            .FirstOrDefault(c => c.Name.Equals(trimmedName, StringComparison.OrdinalIgnoreCase));
        
        // This case-insensitive comparison runs after fuzzy child matching, so a parent whose name
        // equals the input can lose to a child scoring at least 0.85.
        if (parentExactMatch != null)
        {
            _logger.LogDebug("Parent category match found: '{CategoryName}' (ID: {CategoryId})", 
                parentExactMatch.Name, parentExactMatch.Id.Value);
            return parentExactMatch;
        }

        // Then try fuzzy match with parent categories
        var parentBestMatch = parentCategories
            .Select(c => new { Category = c, Similarity = ComputeSimilarity(c.Name, trimmedName) })
            .Where(x => x.Similarity >= FuzzyMatchThreshold)
            .OrderByDescending(x => x.Similarity)
            .FirstOrDefault();

        if (parentBestMatch != null)
        {
            _logger.LogDebug("Parent fuzzy match found: '{CategoryName}' with similarity {Similarity:P0} (ID: {CategoryId})", 
                parentBestMatch.Category.Name, parentBestMatch.Similarity, parentBestMatch.Category.Id.Value);
            return parentBestMatch.Category;
        }

        _logger.LogDebug("No category match found for: '{SuggestedName}'", trimmedName);
        return null;
    }

    /// <summary>
    /// Gets the full category path for a category (e.g., "Parent:Child").
    /// </summary>
    public async Task<string> GetFullPathAsync(Category category, CancellationToken ct = default)
    {
        // A top-level category has no path prefix, and neither does a child whose parent id no
        // longer resolves; both return the bare name.
        if (category.ParentId == null)
        {
            return category.Name;
        }

        var parent = await _categoryRepository.GetByIdAsync(category.ParentId, ct);
        if (parent == null)
        {
            return category.Name;
        }

        return $"{parent.Name}:{category.Name}";
    }

    /// <summary>
    /// Computes Jaro-Winkler similarity between two strings.
    /// Returns a value between 0.0 (completely different) and 1.0 (identical).
    /// </summary>
    internal static decimal ComputeSimilarity(string s1, string s2)
    {
        // Returns 0 rather than throwing for null or empty input, so such names never clear the
        // fuzzy threshold.
        if (string.IsNullOrEmpty(s1) || string.IsNullOrEmpty(s2))
        {
            return 0m;
        }

        // Normalize strings for comparison
        s1 = s1.ToLowerInvariant().Trim();
        // Comparison ignores case and surrounding spaces, so "Groceries " and "groceries" score
        // 1.0.
        s2 = s2.ToLowerInvariant().Trim();

        // Exact match shortcut
        if (s1 == s2)
        {
            return 1.0m;
        }

        // Jaro-Winkler algorithm constants
        const int prefixLength = 4; // Standard prefix length
        // With prefix 4 and factor 0.1 the boost is at most 0.4 of the remaining gap; Jaro 0.8
        // with a 4-character shared prefix gives 0.8 + 4*0.1*0.2 = 0.88.
        const decimal scalingFactor = 0.1m; // Standard scaling factor p

        // Compute Jaro similarity
        var jaroSimilarity = ComputeJaroSimilarity(s1, s2);

        // Find common prefix up to prefixLength
        var commonPrefix = 0;
        var maxLength = Math.Min(prefixLength, Math.Min(s1.Length, s2.Length));
        for (var i = 0; i < maxLength; i++)
        {
            if (s1[i] == s2[i])
            {
                commonPrefix++;
            }
            else
            {
                break;
            }
        }

        // Winkler adjustment
        return jaroSimilarity + (commonPrefix * scalingFactor * (1 - jaroSimilarity));
    }

    /// <summary>
    /// Computes Jaro similarity component of Jaro-Winkler.
    /// </summary>
    private static decimal ComputeJaroSimilarity(string s1, string s2)
    {
        // Edge cases
        if (s1.Length == 0 && s2.Length == 0)
        {
            return 1.0m;
        }

        // Calculate match window size
        var matchWindow = Math.Max(s1.Length, s2.Length) / 2 - 1;
        // For strings of length 1 to 3 the division gives 0, and for length 0 or 1 it can go to
        // -1, so the window is clamped to exact-position matching.
        if (matchWindow < 0)
        {
            matchWindow = 0;
        }

        var s1Matches = new bool[s1.Length];
        var s2Matches = new bool[s2.Length];

        var matches = 0;
        var transpositions = 0;

        // Find matching characters within window
        for (var i = 0; i < s1.Length; i++)
        {
            var start = Math.Max(0, i - matchWindow);
            var end = Math.Min(i + matchWindow + 1, s2.Length);

            for (var j = start; j < end; j++)
            {
                // Each s2 character can be matched once only; skipping already matched positions
                // keeps repeated letters from being counted twice.
                if (s2Matches[j] || s1[i] != s2[j])
                {
                    continue;
                }

                s1Matches[i] = true;
                s2Matches[j] = true;
                matches++;
                break;
            }
        }

        if (matches == 0)
        {
            return 0m;
        }

        // Count transpositions
        var k = 0;
        for (var i = 0; i < s1.Length; i++)
        {
            if (!s1Matches[i])
            {
                continue;
            }

            // k never runs past s2 here because both arrays hold the same number of true flags,
            // one per match.
            while (!s2Matches[k])
            {
                k++;
            }

            if (s1[i] != s2[k])
            {
                transpositions++;
            }

            k++;
        }

        // Jaro similarity formula
        var m = (decimal)matches;
        // Each transposition is counted from both sides, hence the halving; "martha" vs "marhta"
        // gives 6 matches, 2 mismatches, (1+1+5/6)/3 ≈ 0.944.
        return (m / s1.Length + m / s2.Length + (m - transpositions / 2.0m) / m) / 3.0m;
    }
}
