namespace RenlaRa.Application.Common.Services;

/// <summary>
/// Information about a date format.
/// </summary>
/// <param name="Format">The .NET date format string.</param>
/// <param name="Example">An example of the formatted date.</param>
/// <param name="Description">Human-readable description.</param>
public record DateFormatInfo(string Format, string Example, string Description);

/// <summary>
/// Static definitions of common date formats.
/// </summary>
public static class DateFormatOptions
{
    /// <summary>
    /// Available date format options.
    /// </summary>
    public static readonly IReadOnlyList<DateFormatInfo> Formats = new List<DateFormatInfo>
    {
        new("MM/dd/yyyy", "01/15/2026", "US format"),
        new("dd/MM/yyyy", "15/01/2026", "European format"),
        new("yyyy-MM-dd", "2026-01-15", "ISO format"),
        new("dd-MMM-yyyy", "15-Jan-2026", "Abbreviated month"),
        new("MMMM d, yyyy", "January 15, 2026", "Full month name"),
        new("d MMMM yyyy", "15 January 2026", "European full"),
    };
}
