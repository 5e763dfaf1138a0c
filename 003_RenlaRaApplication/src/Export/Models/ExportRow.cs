/*
 * Wraps one export row as a key-to-value map with typed and display-formatted reads.
 */
namespace RenlaRa.Application.Export.Models;

public class ExportRow
{
    public Dictionary<string, object?> Values { get; init; } = new();

    /// <summary>
    /// A missing key or a value of another type yields default, so a boxed int read as decimal
    /// gives 0.
    /// </summary>
    public T GetValue<T>(string key) =>
        Values.TryGetValue(key, out var val) && val is T typed ? typed : default!;

    public string GetDisplayValue(string key)
    {
        if (!Values.TryGetValue(key, out var val) || val is null)
            return string.Empty;

        // Dates print as invariant MM/dd/yyyy and decimals as N2 in the current culture.
        return val switch
        {
            DateTime dt => dt.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture),
            decimal d => d.ToString("N2"),
            _ => val.ToString() ?? string.Empty
        };
    }
}
