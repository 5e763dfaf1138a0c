using System.Globalization;

namespace RenlaRa.Application.Marketplace.Services;

/// <summary>Shared CSV parsing utilities for marketplace settlement parsers.</summary>
internal static class SettlementParserHelpers
{
    /// <summary>Builds a case-insensitive header index from split header fields.</summary>
    internal static Dictionary<string, int> BuildColumnIndex(string[] headers)
    {
        // Header lookups ignore case, so "type" and "Type" resolve to the same column.
        var index = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        for (var i = 0; i < headers.Length; i++)
        {
            var name = headers[i].Trim();
            // Blank header cells are skipped; if a header name repeats, the later column index
            // wins.
            if (!string.IsNullOrEmpty(name))
                index[name] = i;
        }

        return index;
    }

    /// <summary>Gets a trimmed non-empty field value from a data row by column name.</summary>
    internal static string? GetField(string[] fields, Dictionary<string, int> columnIndex, string columnName)
    {
        // A missing column, or a short row without that many fields, gives null instead of
        // throwing.
        if (!columnIndex.TryGetValue(columnName, out var idx) || idx >= fields.Length)
            return null;

        var value = fields[idx].Trim();
        // A field of only spaces is treated as absent, so callers can apply their own defaults
        // with ??.
        return string.IsNullOrEmpty(value) ? null : value;
    }

    /// <summary>Parses a decimal value with invariant culture. Returns <see cref="decimal.Zero"/> on failure.</summary>
    internal static decimal ParseDecimal(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return 0m;
        // Failure yields 0 rather than an error, so an unreadable amount such as "1,2x" silently
        // counts as zero in sums. NumberStyles.Number accepts thousands separators and a leading
        // minus, e.g. "-1,234.50" gives -1234.50.
        return decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out var result)
            ? result
            : 0m;
    }

    /// <summary>Parses a date with invariant culture. Returns <see cref="DateOnly.MinValue"/> on failure.</summary>
    internal static DateOnly ParseDate(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return DateOnly.MinValue;
        // An unreadable date becomes DateOnly.MinValue, which then takes part in Min/Max period
        // calculations.
        return DateOnly.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var result)
            ? result
            : DateOnly.MinValue;
    }

    /// <summary>Splits a CSV line respecting RFC 4180 quoted fields (handles commas and escaped quotes inside quotes).</summary>
    internal static string[] ParseCsvLine(string line)
    {
        var fields = new List<string>();
        var current = new System.Text.StringBuilder();
        var inQuotes = false;

        for (var i = 0; i < line.Length; i++)
        {
            var c = line[i];
            if (c == '"')
            {
                // Only inside quotes is a doubled quote an escaped literal; e.g. "a""b" yields
                // a"b.
                if (inQuotes && i + 1 < line.Length && line[i + 1] == '"')
                {
                    // Escaped quote
                    current.Append('"');
                    i++;
                }
                else
                {
                    // The quote characters themselves are never copied into the field.
                    inQuotes = !inQuotes;
                }
            }
            else if (c == ',' && !inQuotes)
            {
                fields.Add(current.ToString());
                current.Clear();
            }
            else
            {
                current.Append(c);
            }
        }

        // The last field is added after the loop, so a trailing comma produces a final empty field
        // and an empty line produces one empty field.
        fields.Add(current.ToString());
        return fields.ToArray();
    }
}
