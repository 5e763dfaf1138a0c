/*
 * Exposes two shared IValueConverter instances, each created once when the class initializes, for
 * status-based Amazon bindings.
 */
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace RenlaRa.Desktop.Converters;

public static class AmazonConverters
{
    public static readonly IValueConverter StatusToBrushConverter = new AmazonStatusToBrushConverter();
    public static readonly IValueConverter StatusToTextConverter = new AmazonStatusToTextConverter();
}
