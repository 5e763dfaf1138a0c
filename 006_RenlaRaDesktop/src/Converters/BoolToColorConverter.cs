/*
 * Maps a boolean to one of two brush resource keys and resolves that key against the current
 * application's active theme variant. The keys come from the instance's properties, or per binding
 * from a "true|false" parameter string that overrides both.
 */
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace RenlaRa.Desktop.Converters;

/// <summary>
/// Converter that maps a boolean value to configurable brush resources.
/// </summary>
public class BoolToColorConverter : IValueConverter
{
    /// <summary>
    /// No keys are set here, so this instance yields null unless the binding passes a key pair as
    /// the parameter.
    /// </summary>
    public static readonly BoolToColorConverter Instance = new();
    public static readonly BoolToColorConverter PositiveNegative = new() { TrueColorKey = "SemanticPositiveBrush", FalseColorKey = "SemanticNegativeBrush" };

    public string? TrueColorKey { get; set; }
    public string? FalseColorKey { get; set; }

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        var trueKey = TrueColorKey;
        var falseKey = FalseColorKey;

        if (parameter is string pString)
        {
            // For example, "SemanticSuccessBrush|TextSecondaryBrush" splits into two keys. A
            // string that does not split into exactly two parts, such as "A|B|C", is ignored and
            // the property keys stay.
            var parts = pString.Split('|');
            if (parts.Length == 2)
            {
                trueKey = parts[0];
                falseKey = parts[1];
            }
        }

        // A null or non-bool value selects the false key.
        var key = value is bool b && b ? trueKey : falseKey;
        // A null or empty key skips the lookup and returns null.
        if (!string.IsNullOrEmpty(key) && Avalonia.Application.Current!.TryGetResource(key, Avalonia.Application.Current.ActualThemeVariant, out var color))
            return color as IBrush;

        return null;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
