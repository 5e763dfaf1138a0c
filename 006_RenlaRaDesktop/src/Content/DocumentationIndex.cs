using System.Reflection;

namespace RenlaRa.Desktop.Content;

/// <summary>
/// Indexes all embedded guide files and provides lookup capabilities.
/// </summary>
public static class DocumentationIndex
{
    /// <summary>
    /// The guides are loaded on first access only; Lazy's default mode makes concurrent first calls
    /// share one load.
    /// </summary>
    private static readonly Lazy<Dictionary<string, string>> _guideCache = new(LoadAllGuides);

    /// <summary>
    /// Returns the cached content of a specific guide file by its resource name suffix
    /// (e.g. "guide-bank-reconciliation.md"). Returns null if not found.
    /// </summary>
    public static string? GetGuideContent(string guideFileName) =>
        _guideCache.Value.TryGetValue(guideFileName, out var content) ? content : null;

    /// <summary>
    /// Returns a combined markdown string for the guides mapped to the topics in
    /// <paramref name="topicIds"/>, limited to <paramref name="maxGuides"/> guides.
    /// </summary>
    public static string GetCombinedContent(IEnumerable<string> topicIds, int maxGuides = 3)
    {
        var seen = new HashSet<string>();
        var parts = new List<string>();

        foreach (var topicId in topicIds)
        {
            if (!GuideContent.TopicToGuideFiles.TryGetValue(topicId, out var files)) continue;
            foreach (var file in files)
            {
                // Stops the inner loop at the limit; the check below then ends the outer loop, so
                // topic order decides which guides survive.
                if (parts.Count >= maxGuides) break;
                // A guide mapped to several topics is added once, and the duplicate does not count
                // toward maxGuides.
                if (!seen.Add(file)) continue;
                var content = GetGuideContent(file);
                if (content != null) parts.Add(content);
            }
            if (parts.Count >= maxGuides) break;
        }

        return string.Join("\n\n---\n\n", parts);
    }

    /// <summary>
    /// Returns list of guide resource file suffixes available.
    /// </summary>
    public static IReadOnlyList<string> GetAvailableGuides() =>
        _guideCache.Value.Keys.ToList();

    /// <summary>
    /// Free-text search across all guide contents.
    /// Returns up to <paramref name="maxResults"/> guide file suffixes
    /// whose content contains all the query terms (case-insensitive).
    /// </summary>
    public static IReadOnlyList<string> SearchAllGuides(string query, int maxResults = 3)
    {
        // Splits on single spaces only, so tabs or punctuation stay inside a term; an empty query
        // gives no terms, and every guide then matches with a score of zero.
        var terms = query.ToLowerInvariant()
            .Split(' ', StringSplitOptions.RemoveEmptyEntries);

        return _guideCache.Value
            .Where(kvp => terms.All(t => kvp.Value.Contains(t, StringComparison.OrdinalIgnoreCase)))
            .OrderByDescending(kvp => terms.Sum(t => CountOccurrences(kvp.Value, t)))
            .Take(maxResults)
            .Select(kvp => kvp.Key)
            .ToList();
    }

    private static int CountOccurrences(string text, string term)
    {
        int count = 0, idx = 0;
        while ((idx = text.IndexOf(term, idx, StringComparison.OrdinalIgnoreCase)) != -1)
        {
            count++;
            // Skips past the match, so overlapping hits are not counted: "aa" occurs once in
            // "aaa".
            idx += term.Length;
        }
        return count;
    }

    private static Dictionary<string, string> LoadAllGuides()
    {
        var dict = new Dictionary<string, string>();
        var assembly = Assembly.GetExecutingAssembly();

        foreach (var resourceName in assembly.GetManifestResourceNames())
        {
            // Only resources whose names start with "Guides.guide-" and end in ".md" are indexed;
            // the key keeps the "guide-" part, e.g. "guide-bank-reconciliation.md".
            if (!resourceName.StartsWith("Guides.guide-") || !resourceName.EndsWith(".md"))
                continue;

            // Resource name pattern: "Guides.guide-bank-reconciliation.md"
            var key = resourceName["Guides.".Length..]; // strip "Guides." prefix
            using var stream = assembly.GetManifestResourceStream(resourceName);
            // A null stream is skipped rather than stored.
            if (stream == null) continue;
            using var reader = new StreamReader(stream);
            dict[key] = reader.ReadToEnd();
        }

        return dict;
    }
}
