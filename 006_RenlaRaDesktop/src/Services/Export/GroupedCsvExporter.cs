using System.IO;
using System.Text;
using RenlaRa.Application.Export.Models;

namespace RenlaRa.Desktop.Services.Export;

/// <summary>
/// Exports grouped report data to a CSV file with proper group structure,
/// subtotals per group level, and a grand total. Supports multi-level hierarchy.
/// </summary>
public static class GroupedCsvExporter
{
    /// <summary>
    /// Runs on a worker thread; the returned task completes once the whole file has been written,
    /// and any failure surfaces through that task.
    /// </summary>
    public static Task ExportAsync(
        string filePath,
        ExportGroupNode rootNode,
        ExportConfiguration config,
        IReadOnlyList<ExportFieldDefinition> allFields)
    {
        return Task.Run(() =>
        {
            // Column order is fixed here and reused by every row writer, so header, data, subtotal
            // and total cells line up by index.
            var visibleFields = BuildVisibleFields(allFields, config);
            var groupLevelCount = config.GroupLevels.Count;

            var sb = new StringBuilder();

            // --- Header row ---
            var headerCells = new List<string>();
            for (int i = 0; i < groupLevelCount; i++)
            {
                // One prefix column per configured group level, named "Group 1", "Group 2" and so
                // on; a node tree deeper than GroupLevels.Count would index past the label array.
                headerCells.Add($"Group {i + 1}");
            }
            headerCells.AddRange(visibleFields.Select(f => f.DisplayName));
            sb.AppendLine(string.Join(",", headerCells.Select(EscapeCsv)));

            // --- Data rows with group structure ---
            // Track the current group path so we know when groups change
            var currentGroupPath = new string[groupLevelCount];

            // A root with children is walked as a tree and its own Rows are not written; only a
            // root without children writes Rows directly.
            if (rootNode.Children.Count > 0)
            {
                foreach (var child in rootNode.Children)
                {
                    WriteGroupNode(sb, child, config, visibleFields, currentGroupPath, 0, groupLevelCount);
                }
            }
            else
            {
                // No groups — flat export
                foreach (var row in rootNode.Rows)
                {
                    // With no children the label array holds only nulls, so every group prefix
                    // cell comes out empty.
                    WriteDataRow(sb, row, visibleFields, currentGroupPath, groupLevelCount);
                }
            }

            // --- Grand total ---
            if (config.ShowGrandTotal)
            {
                var totalCells = new List<string>();
                for (int i = 0; i < groupLevelCount; i++)
                {
                    // Group columns stay blank so the label lands in the first data column.
                    totalCells.Add("");
                }
                
                var totalLabel = config.ShowTransactionCount 
                    ? $"Grand Total ({rootNode.TransactionCount} transaction{(rootNode.TransactionCount == 1 ? "" : "s")})"
                    : "Grand Total";
                // The label replaces the first visible field's value, which is why the loop below
                // starts at index 1.
                totalCells.Add(EscapeCsv(totalLabel));

                // The total goes under every Amount or Credit column at index 1 or later; with
                // only one visible field, no total value is written.
                for (int i = 1; i < visibleFields.Count; i++)
                {
                    totalCells.Add(
                        visibleFields[i].Key is "Amount" or "Credit"
                            ? EscapeCsv(rootNode.Subtotal.ToString("N2"))
                            : "");
                }

                // Each cell is escaped before the join; the "N2" number may contain the culture's
                // group separator.
                sb.AppendLine(string.Join(",", totalCells));
            }

            // The UTF-8 byte order mark is written so spreadsheet apps detect the encoding; an
            // existing file is overwritten.
            File.WriteAllText(filePath, sb.ToString(), new UTF8Encoding(true));
        });
    }

    /// <summary>
    /// Recursively writes a group node and its children, including subtotals at each level.
    /// </summary>
    private static void WriteGroupNode(
        StringBuilder sb,
        ExportGroupNode node,
        ExportConfiguration config,
        List<ExportFieldDefinition> visibleFields,
        string[] groupLabels,
        int levelIndex,
        int totalLevels)
    {
        // Set the label for this level
        groupLabels[levelIndex] = node.Label;
        // Clear deeper levels (they'll be set when we recurse)
        for (int i = levelIndex + 1; i < totalLevels; i++)
        {
            // Labels from a previous sibling branch are cleared, so a deeper group never shows a
            // stale name.
            groupLabels[i] = "";
        }

        if (node.Children.Count > 0)
        {
            // This group has sub-groups — recurse into children
            foreach (var child in node.Children)
            {
                // Subtotals are written after the children (post-order), so each group's subtotal
                // follows all its nested content.
                WriteGroupNode(sb, child, config, visibleFields, groupLabels, levelIndex + 1, totalLevels);
            }
        }
        else if (!config.SummaryOnly)
        {
            // Leaf group — write detail rows
            foreach (var row in node.Rows)
            {
                WriteDataRow(sb, row, visibleFields, groupLabels, totalLevels);
            }
        }

        // Write subtotal at this group level (if enabled)
        if (config.ShowSubtotals)
        {
            var subtotalCells = new List<string>();
            // Fill group columns: this level's value goes at its index, others are empty
            for (int i = 0; i < totalLevels; i++)
            {
                // Only this level's column carries the group name, so nested subtotals can be told
                // apart by column.
                subtotalCells.Add(i == levelIndex ? EscapeCsv(node.Label) : "");
            }

            var subtotalLabel = config.ShowTransactionCount 
                ? $"Subtotal ({node.TransactionCount} transaction{(node.TransactionCount == 1 ? "" : "s")})"
                : "Subtotal";
            subtotalCells.Add(EscapeCsv(subtotalLabel));

            // Index 0 is skipped because the subtotal label occupies the first data column.
            for (int i = 1; i < visibleFields.Count; i++)
            {
                subtotalCells.Add(
                    visibleFields[i].Key is "Amount" or "Credit"
                        ? EscapeCsv(node.Subtotal.ToString("N2"))
                        : "");
            }

            sb.AppendLine(string.Join(",", subtotalCells));
        }
    }

    /// <summary>
    /// Writes a single data row with group path prefix columns.
    /// </summary>
    private static void WriteDataRow(
        StringBuilder sb,
        ExportRow row,
        List<ExportFieldDefinition> visibleFields,
        string[] groupLabels,
        int totalLevels)
    {
        var cells = new List<string>();

        // Group prefix columns
        for (int i = 0; i < totalLevels; i++)
        {
            // Each detail row repeats the full group path, so rows still carry their grouping when
            // sorted or filtered.
            cells.Add(EscapeCsv(groupLabels[i]));
        }

        // Data columns
        foreach (var col in visibleFields)
        {
            if (col.Key == "Charge")
            {
                // Display the positive charge amount
                var amtValue = row.Values.GetValueOrDefault( "Amount");
                // Negative amounts show as a positive charge, e.g. -12.50 gives "12.50" here and
                // blank under Credit.
                cells.Add(amtValue is decimal d && d < 0 ? EscapeCsv(Math.Abs(d).ToString("N2")) : "");
            }
            else if (col.Key == "Credit")
            {
                // Display the positive credit amount
                var amtValue = row.Values.GetValueOrDefault( "Amount");
                // Zero counts as a credit: 0 gives "0.00" here and blank under Charge.
                cells.Add(amtValue is decimal d && d >= 0 ? EscapeCsv(d.ToString("N2")) : "");
            }
            else
            {
                cells.Add(EscapeCsv(row.GetDisplayValue(col.Key)));
            }
        }

        sb.AppendLine(string.Join(",", cells));
    }

    /// <summary>
    /// Builds visible columns with Debit/Credit expansion.
    /// </summary>
    private static List<ExportFieldDefinition> BuildVisibleFields(
        IReadOnlyList<ExportFieldDefinition> allFields,
        ExportConfiguration config)
    {
        var visible = new List<ExportFieldDefinition>();
        foreach (var field in allFields)
        {
            // Fields keep the order of allFields; VisibleColumnKeys only filters them.
            if (!config.VisibleColumnKeys.Contains(field.Key)) continue;

            if (field.Key == "Amount" && config.UseDebitCreditMode)
            {
                // The synthetic columns read the row's "Amount" value, so the rows need no Charge
                // or Credit values of their own.
                visible.Add(new ExportFieldDefinition("Charge", "Charge", ExportFieldType.Currency, false));
                visible.Add(new ExportFieldDefinition("Credit", "Credit", ExportFieldType.Currency, false));
            }
            else
            {
                visible.Add(field);
            }
        }

        if (config.ShowRunningBalance)
        {
            // The balance column is always last and is read from the row by the key
            // "RunningBalance".
            visible.Add(new ExportFieldDefinition("RunningBalance", "Balance", ExportFieldType.Currency, false));
        }

        return visible;
    }

    private static string EscapeCsv(string value)
    {
        // Null and empty both become an empty cell.
        if (string.IsNullOrEmpty(value)) return "";
        if (value.Contains(',') || value.Contains('"') || value.Contains('\n') || value.Contains('\r'))
        {
            // A field containing a separator, quote or line break is wrapped in quotes, with inner
            // quotes doubled, e.g. a"b becomes "a""b".
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }
        return value;
    }
}
