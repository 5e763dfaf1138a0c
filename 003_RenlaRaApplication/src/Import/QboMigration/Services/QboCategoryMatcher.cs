namespace RenlaRa.Application.Import.QboMigration.Services;

/// <summary>
/// Provides flexible category matching for QBO migration.
/// Handles exact matches, child-prefix matches, parent-fallback matches,
/// and leaf-name-only matches.
/// </summary>
public static class QboCategoryMatcher
{
    /// <summary>
    /// Attempts to match a source QBO category path against the destination category map
    /// using multiple strategies: exact match, child prefix, parent fallback, then leaf name only.
    /// </summary>
    public static Guid? FindWithFlexibleMatch(
        Dictionary<string, Guid> categoryIdMap,
        string categoryPath)
    {
        // A blank or whitespace path never matches, even if the map holds a blank key.
        if (string.IsNullOrWhiteSpace(categoryPath))
        {
            return null;
        }

        // 1. Exact match
        if (categoryIdMap.TryGetValue(categoryPath, out var exactMatch))
        {
            return exactMatch;
        }

        // 2. Child prefix: destination might be more specific
        //    e.g. source "Expenses:Auto" → destination "Expenses:Auto:Auto Repairs"
        var childMatch = FindChildMatch(categoryIdMap, categoryPath);
        if (childMatch.HasValue)
        {
            return childMatch;
        }

        // 3. Parent fallback: source might be more specific than destination
        //    e.g. source "Expenses:Auto:Auto Repairs" → destination "Expenses:Auto"
        var parentMatch = FindParentMatch(categoryIdMap, categoryPath);
        if (parentMatch.HasValue)
        {
            return parentMatch;
        }

        // 4. Leaf name only: destination might have different hierarchy but same leaf
        //    e.g. source "Uncategorized Income" → destination "Income:Uncategorized Income"
        var leafMatch = FindLeafMatch(categoryIdMap, categoryPath);
        if (leafMatch.HasValue)
        {
            return leafMatch;
        }

        return null;
    }

    /// <summary>
    /// Finds a destination category where the path starts with the source path + ":"
    /// (i.e., destination is more specific).
    /// </summary>
    private static Guid? FindChildMatch(
        Dictionary<string, Guid> categoryIdMap,
        string parentPath)
    {
        // FirstOrDefault returns the first child in the dictionary's enumeration order, so with
        // several children the one picked depends on insertion order, not on closeness.
        var childKey = categoryIdMap.Keys.FirstOrDefault(k =>
            k.StartsWith(parentPath + ":", StringComparison.OrdinalIgnoreCase));

        return childKey != null ? categoryIdMap[childKey] : null;
    }

    /// <summary>
    /// Finds a destination category where the source path is more specific than the
    /// destination path (i.e., the source path starts with destination + ":").
    /// </summary>
    private static Guid? FindParentMatch(
        Dictionary<string, Guid> categoryIdMap,
        string childPath)
    {
        // A path with no colon has no parent, so only the child and leaf steps can match it.
        if (!childPath.Contains(':'))
        {
            return null;
        }

        // Only one level is cut off. For "A:B:C" this tries "A:B" and never "A".
        var parentPath = childPath[..childPath.LastIndexOf(':')];

        if (categoryIdMap.TryGetValue(parentPath, out var parentMatch))
        {
            return parentMatch;
        }

        // Also try matching a destination that sits under the source's parent
        // (e.g. a sibling of the source)
        var parentCandidate = categoryIdMap.Keys.FirstOrDefault(k =>
            k.StartsWith(parentPath + ":", StringComparison.OrdinalIgnoreCase));

        return parentCandidate != null ? categoryIdMap[parentCandidate] : null;
    }

    /// <summary>
    /// Finds a destination category with the same leaf (last segment) name as the source.
    /// </summary>
    private static Guid? FindLeafMatch(
        Dictionary<string, Guid> categoryIdMap,
        string categoryPath)
    {
        // Every key is split and compared, so this last step reads the whole map for each
        // unmatched path.
        var leafName = GetLeafName(categoryPath);

        // The leaf name is not trimmed, so "Income: Sales" has leaf " Sales" and does not match
        // "Sales".
        var leafMatch = categoryIdMap.Keys.FirstOrDefault(k =>
            GetLeafName(k).Equals(leafName, StringComparison.OrdinalIgnoreCase));

        return leafMatch != null ? categoryIdMap[leafMatch] : null;
    }

    /// <summary>
    /// Gets the last segment of a colon-delimited path.
    /// </summary>
    public static string GetLeafName(string categoryPath)
    {
        if (string.IsNullOrWhiteSpace(categoryPath))
        {
            return string.Empty;
        }

        // The text after the last colon is kept as is. A trailing colon gives an empty leaf.
        return categoryPath.Contains(':')
            ? categoryPath[(categoryPath.LastIndexOf(':') + 1)..]
            : categoryPath;
    }

    /// <summary>
    /// Gets the parent path (everything before the last colon).
    /// Returns null if there is no parent.
    /// </summary>
    public static string? GetParentPath(string categoryPath)
    {
        if (string.IsNullOrWhiteSpace(categoryPath) || !categoryPath.Contains(':'))
        {
            return null;
        }

        // Unlike SplitPath, this keeps the spaces and empty segments before the last colon.
        return categoryPath[..categoryPath.LastIndexOf(':')];
    }

    /// <summary>
    /// Splits a colon-delimited category path into its segments.
    /// </summary>
    public static string[] SplitPath(string categoryPath)
    {
        if (string.IsNullOrWhiteSpace(categoryPath))
        {
            return [];
        }

        // Segments are trimmed and empty ones dropped, so "A::B " gives ["A", "B"].
        return categoryPath
            .Split(':')
            .Select(s => s.Trim())
            .Where(s => !string.IsNullOrEmpty(s))
            .ToArray();
    }
}
