/*
 * Builds a tree of grouped export rows, one tree level per configured group level, then rolls
 * amounts and row counts up from the leaves to the root. GroupRows creates the root, BuildGroups
 * recurses level by level, and CalculateSubtotals fills totals bottom-up once the tree is
 * complete.
 */
using RenlaRa.Application.Export.Models;

namespace RenlaRa.Application.Export.Services;

public class ExportGroupingService
{
    /// <summary>
    /// Groups rows by the first level, then each subsequent level hierarchically.
    /// </summary>
    public ExportGroupNode GroupRows(IReadOnlyList<ExportRow> rows, IReadOnlyList<ExportGroupLevel> levels)
    {
        var root = new ExportGroupNode { Level = 0, Label = "Root" };
        // With no levels, the root holds all rows directly and becomes the only leaf.
        if (levels.Count == 0)
        {
            root.Rows = rows.ToList();
        }
        else
        {
            root.Children = BuildGroups(rows, levels, 0);
        }

        CalculateSubtotals(root);
        return root;
    }

    private List<ExportGroupNode> BuildGroups(IReadOnlyList<ExportRow> rows, IReadOnlyList<ExportGroupLevel> levels, int levelIndex)
    {
        var level = levels[levelIndex];
        var groups = rows.GroupBy(r => GetGroupKey(r, level.FieldKey));

        // Any direction other than Ascending sorts descending. Keys compare as case-insensitive
        // strings, so month keys like "2024-03" sort chronologically.
        var sorted = level.SortDirection != SortDirection.Ascending
            ? groups.OrderByDescending(g => g.Key, StringComparer.OrdinalIgnoreCase)
            : groups.OrderBy(g => g.Key, StringComparer.OrdinalIgnoreCase);

        var nodes = new List<ExportGroupNode>();
        foreach (var group in sorted)
        {
            var node = new ExportGroupNode
            {
                Label = string.IsNullOrWhiteSpace(group.Key) ? "(Uncategorized)" : group.Key,
                Level = levelIndex + 1
            };

            // Only the last level stores rows. Every higher level stores only child groups.
            if (levelIndex + 1 < levels.Count)
            {
                node.Children = BuildGroups(
                    group.ToList(),
                    levels,
                    levelIndex + 1);
            }
            else
            {
                node.Rows = group.ToList();
            }

            nodes.Add(node);
        }

        return nodes;
    }

    private static string GetGroupKey(ExportRow row, string fieldKey)
    {
        if (row.Values.TryGetValue(fieldKey, out var val) && val != null)
        {
            // Dates group by month, so a row dated 2024-03-15 falls into "2024-03".
            return val is DateTime dt ? dt.ToString("yyyy-MM") : val.ToString() ?? string.Empty;
        }
        return string.Empty;
    }

    private static void CalculateSubtotals(ExportGroupNode node)
    {
        if (node.Children.Count > 0)
        {
            foreach (var child in node.Children)
                CalculateSubtotals(child);

            node.Subtotal = node.Children.Sum(c => c.Subtotal);
            node.TransactionCount = node.Children.Sum(c => c.TransactionCount);
        }
        else
        {
            // Leaf subtotals read each row's "Amount". A missing or non-decimal value counts as 0
            // but still adds to the count.
            node.Subtotal = node.Rows.Sum(r => r.GetValue<decimal>("Amount"));
            node.TransactionCount = node.Rows.Count;
        }
    }
}
