/*
 * Format tries its cases in order: a failed result, then no rows, then a single cell, then a table
 * whose header and cells go through FormatValue and Escape. Columns come from ColumnNames when
 * that array is non-empty, otherwise from the first row's keys, so a later row lacking one of
 * those keys shows a dash in that cell.
 */
using System.Globalization;
using System.Text;

namespace RenlaRa.Application.AI.Services.NaturalLanguageQuery;

/// <summary>
/// Turns a query result into chat Markdown: one value as a sentence, several rows as a table of
/// at most <see cref="MaxRows"/> rows, and failures or empty results as a short explanation.
/// </summary>
public class QueryResultFormatter : IQueryResultFormatter
{
    private const int MaxRows = 25;

    public string Format(QueryExecutionResult result, string originalQuery)
    {
        if (!result.Success)
            return $"I couldn't run the query for \"{originalQuery}\": {result.ErrorMessage ?? "unknown error"}";

        var rows = result.Rows ?? [];
        if (rows.Count == 0)
            return $"No results found for \"{originalQuery}\".";

        var columns = result.ColumnNames is { Length: > 0 } names ? names : rows[0].Keys.ToArray();

        // One row with one column becomes a bold label and value: column TotalSpent holding 42.5m
        // gives "**TotalSpent:** $42.50" under an en-US culture.
        if (rows.Count == 1 && columns.Length == 1)
            return $"**{columns[0]}:** {FormatValue(columns[0], rows[0].GetValueOrDefault(columns[0]))}";

        var sb = new StringBuilder();
        // RowCount can be larger than the rows actually returned, and the larger figure is
        // reported: with RowCount 40 and 25 rows the header says 40 and the footer adds 15 more.
        var total = Math.Max(result.RowCount, rows.Count);
        sb.AppendLine(total == 1 ? "Found **1** result:" : $"Found **{total}** results:");
        sb.AppendLine();
        sb.AppendLine("| " + string.Join(" | ", columns.Select(Escape)) + " |");
        // One " --- |" is written per column, so three columns give "| --- | --- | --- |".
        sb.AppendLine("|" + string.Concat(columns.Select(_ => " --- |")));

        foreach (var row in rows.Take(MaxRows))
        {
            var cells = columns.Select(c => Escape(FormatValue(c, row.GetValueOrDefault(c))));
            sb.AppendLine("| " + string.Join(" | ", cells) + " |");
        }

        if (total > MaxRows)
        {
            sb.AppendLine();
            sb.AppendLine($"_…and {total - MaxRows} more rows._");
        }

        // TrimEnd drops the newline that the last AppendLine left behind.
        return sb.ToString().TrimEnd();
    }

    /// <summary>
    /// Money-like columns (amount, total, balance, spent and the like) print as currency; other
    /// numbers with group separators; missing values as a dash.
    /// </summary>
    private static string FormatValue(string column, object? value)
    {
        // The keywords match as case-insensitive substrings, so AmountPaid or monthly_total both
        // count as money.
        var isMoney = new[] { "Amount", "Total", "Balance", "Spent", "Remaining", "Budgeted", "Price", "Cost", "Paid", "Sum" }
            .Any(k => column.Contains(k, StringComparison.OrdinalIgnoreCase));

        // Integers outside money columns fall to the last arm and print without group separators.
        // A DateTime at exactly midnight prints as a date only.
        return value switch
        {
            null or DBNull => "—",
            decimal d => isMoney ? d.ToString("C", CultureInfo.CurrentCulture) : d.ToString("N2", CultureInfo.CurrentCulture),
            double d => isMoney ? ((decimal)d).ToString("C", CultureInfo.CurrentCulture) : d.ToString("N2", CultureInfo.CurrentCulture),
            float f => isMoney ? ((decimal)f).ToString("C", CultureInfo.CurrentCulture) : f.ToString("N2", CultureInfo.CurrentCulture),
            long or int when isMoney => Convert.ToDecimal(value).ToString("C", CultureInfo.CurrentCulture),
            DateTime dt => dt.TimeOfDay == TimeSpan.Zero ? dt.ToString("yyyy-MM-dd") : dt.ToString("yyyy-MM-dd HH:mm"),
            DateOnly date => date.ToString("yyyy-MM-dd"),
            _ => value.ToString() ?? string.Empty
        };
    }

    /// <summary>
    /// A pipe would split a cell and a line break would end the table row, so both are neutralised
    /// in headers and cells alike.
    /// </summary>
    private static string Escape(string text) => text.Replace("|", "\\|").Replace("\r", " ").Replace("\n", " ");
}
