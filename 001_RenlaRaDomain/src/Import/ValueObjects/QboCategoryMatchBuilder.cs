namespace RenlaRa.Domain.Import.ValueObjects;

/// <summary>
/// Builder class for QboCategoryMatch that handles progressive search:
/// exact → parent → child → leaf
/// </summary>
public class QboCategoryMatchBuilder
{
    private readonly string _qboCategoryPath;
    private readonly Dictionary<string, Guid> _categoryIdMap;

    /// <summary>
    /// The map is held by reference, not copied; later changes by the caller affect Build results.
    /// Exact and child lookups use the dictionary's own comparer, while the prefix and leaf scans
    /// ignore case.
    /// </summary>
    public QboCategoryMatchBuilder(string qboCategoryPath, Dictionary<string, Guid> categoryIdMap)
    {
        _qboCategoryPath = qboCategoryPath;
        _categoryIdMap = categoryIdMap;
    }

    /// <summary>
    /// Builds the match result by progressively searching the category map.
    /// Returns the best match found, or NoMatch if none.
    /// </summary>
    public QboCategoryMatch Build()
    {
        // Blank input short-circuits before any lookup, keeping the prefix scans from matching
        // every key through a bare ":" prefix.
        if (string.IsNullOrWhiteSpace(_qboCategoryPath))
            return QboCategoryMatch.NoMatch(_qboCategoryPath);

        // Try exact match first
        var exactMatch = TryExactMatch();
        // Order fixes precedence: the first step that finds anything wins, even if a later step
        // would pick a different category.
        if (exactMatch != null)
            return exactMatch;

        // Try parent match
        var parentMatch = TryParentMatch();
        if (parentMatch != null)
            return parentMatch;

        // Try child match
        var childMatch = TryChildMatch();
        if (childMatch != null)
            return childMatch;

        // Try leaf match
        var leafMatch = TryLeafMatch();
        if (leafMatch != null)
            return leafMatch;

        // No match found
        return QboCategoryMatch.NoMatch(_qboCategoryPath);
    }

    /// <summary>
    /// Attempts an exact match (higher confidence = 100).
    /// </summary>
    private QboCategoryMatch? TryExactMatch()
    {
        // Case sensitivity here follows the comparer the map was built with.
        if (_categoryIdMap.TryGetValue(_qboCategoryPath, out var categoryId))
        {
            return QboCategoryMatch.Exact(_qboCategoryPath, categoryId, _qboCategoryPath);
        }
        return null;
    }

    /// <summary>
    /// Attempts parent match (higher confidence = 90).
    /// This occurs when the QBO path is a parent of a Chart of Accounts path.
    /// E.g., QBO: "Expenses", CoA: "Expenses:Voyages"
    /// </summary>
    private QboCategoryMatch? TryParentMatch()
    {
        // Find categories that are descendants of the QBO path
        var descendant = _categoryIdMap.Keys.FirstOrDefault(k => k.StartsWith(_qboCategoryPath + ":", StringComparison.OrdinalIgnoreCase));
        // When several descendants exist, the first in dictionary enumeration order is taken,
        // which is not guaranteed stable.
        if (descendant != null)
        {
            return QboCategoryMatch.ParentMatch(_qboCategoryPath, _categoryIdMap[descendant], descendant);
        }
        return null;
    }

    /// <summary>
    /// Attempts child match (higher confidence = 80).
    /// This occurs when the QBO path is a child of a Chart of Accounts path.
    /// E.g., QBO: "Expenses:Voyages", CoA: "Expenses"
    /// </summary>
    private QboCategoryMatch? TryChildMatch()
    {
        // Only try this if there's a parent (multi-level path)
        if (!_qboCategoryPath.Contains(':'))
            return null;

        // Only the immediate parent is tried; for "A:B:C" a map holding just "A" does not match
        // here.
        var parentPath = _qboCategoryPath[..(_qboCategoryPath.LastIndexOf(':'))];
        if (_categoryIdMap.TryGetValue(parentPath, out var categoryId))
        {
            return QboCategoryMatch.ChildMatch(_qboCategoryPath, categoryId, parentPath);
        }

        // Also try categories that sit under the same parent
        var parentChild = _categoryIdMap.Keys.FirstOrDefault(k =>
            k.StartsWith(parentPath + ":", StringComparison.OrdinalIgnoreCase));
        // A sibling under the same parent, such as "A:X" for "A:B", is scored like a direct parent
        // hit at 80.
        if (parentChild != null)
        {
            return QboCategoryMatch.ChildMatch(_qboCategoryPath, _categoryIdMap[parentChild], parentChild);
        }

        return null;
    }

    /// <summary>
    /// Attempts leaf match (confidence = 70).
    /// Matches just the last part of the path regardless of hierarchy.
    /// E.g., QBO: "Expenses:Vehicle:Repair", CoA: "Maintenance:Repair"
    /// </summary>
    private QboCategoryMatch? TryLeafMatch()
    {
        // Extract the leaf (last part) from the QBO category path
        var leafName = QboCategoryMatch.GetLeafName(_qboCategoryPath);

        // Search the category map for any category whose leaf name matches
        var match = _categoryIdMap.Keys.FirstOrDefault(k =>
            QboCategoryMatch.GetLeafName(k).Equals(leafName, StringComparison.OrdinalIgnoreCase));

        // Matching the leaf alone ignores the hierarchy, so unrelated branches sharing a last
        // segment are treated as equal; the first key found wins.
        if (match != null)
        {
            return QboCategoryMatch.LeafMatch(_qboCategoryPath, _categoryIdMap[match], match);
        }

        return null;
    }
}
