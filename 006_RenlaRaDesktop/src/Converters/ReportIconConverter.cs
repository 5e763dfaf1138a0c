using System.Globalization;
using Avalonia.Data.Converters;
using FluentIcons.Common;

namespace RenlaRa.Desktop.Converters;

/// <summary>
/// Maps the upstream report icon string (e.g. "ChartPie") to the
/// corresponding FluentIcons.Common.Symbol enum member. Unknown names
/// fall back to a generic icon.
/// </summary>
public class ReportIconConverter : IValueConverter
{
    public static readonly ReportIconConverter Instance = new();

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Both null and non-string values become null here, so they get the generic icon.
        var name = value as string;
        if (name == null)
        {
            return Symbol.Document;
        }

        // Most names map to the Symbol of the same name. "ChartPie" is the exception and maps to
        // DataPie. Matching is case-sensitive.
        return name switch
        {
            "ChartPie" => Symbol.DataPie,
            "ArrowTrending" => Symbol.ArrowTrending,
            "TargetArrow" => Symbol.TargetArrow,
            "ChartMultiple" => Symbol.ChartMultiple,
            "Money" => Symbol.Money,
            "ArrowTrendingLines" => Symbol.ArrowTrendingLines,
            "DocumentText" => Symbol.DocumentText,
            "Briefcase" => Symbol.Briefcase,
            _ => Symbol.Document
        };
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
