/*
 * Supplies two shared, one-way converters that each return true only when a GroupedReportViewMode
 * value equals the mode fixed at construction, so a checkable control can show whether its mode is
 * active.
 */
using Avalonia.Data.Converters;

namespace RenlaRa.Desktop.Controls;

/// <summary>
/// Converts a GroupedReportViewMode enum value to bool for IsChecked binding.
/// </summary>
public sealed class GroupedReportViewModeConverter : IValueConverter
{
    public static GroupedReportViewModeConverter IsSummary { get; } =
        new(GroupedReportViewMode.Summary);

    public static GroupedReportViewModeConverter IsSummaryOnly { get; } =
        new(GroupedReportViewMode.SummaryOnly);

    private readonly GroupedReportViewMode _match;
    /// <summary>
    /// The private constructor limits instances to the two static properties.
    /// </summary>
    private GroupedReportViewModeConverter(GroupedReportViewMode match) => _match = match;

    /// <summary>
    /// Null or any non-enum input yields false rather than an error.
    /// </summary>
    public object Convert(object? value, Type targetType, object? parameter,
        System.Globalization.CultureInfo culture) =>
        value is GroupedReportViewMode m && m == _match;

    public object ConvertBack(object? value, Type targetType, object? parameter,
        System.Globalization.CultureInfo culture) =>
        throw new NotSupportedException("GroupedReportViewModeConverter is one-way.");
}
