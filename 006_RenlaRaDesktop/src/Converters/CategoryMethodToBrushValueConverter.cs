/*
 * Maps the name of a categorization method to one of six fixed badge brushes. Exact names are
 * checked first. After that come substring tests in switch order, so the first listed keyword
 * found in the name wins. Null, empty, non-string or unmatched values get GrayBrush. The brushes
 * are shared static instances rather than theme resources, so they do not change with the theme
 * variant.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace RenlaRa.Desktop.Converters;

/// <summary>
/// Converts a category method string to a fixed badge brush.
/// </summary>
public class CategoryMethodToBrushValueConverter : IValueConverter
{
    /// <summary>
    /// Created once and returned by every conversion that lands on this category, so all badges of
    /// one kind share the same instance.
    /// </summary>
    private static readonly SolidColorBrush GrayBrush = new(Color.Parse("#64748B"));
    private static readonly SolidColorBrush BlueBrush = new(Color.Parse("#3B82F6"));
    private static readonly SolidColorBrush CyanBrush = new(Color.Parse("#0891B2"));
    private static readonly SolidColorBrush GreenBrush = new(Color.Parse("#10B981"));
    private static readonly SolidColorBrush PurpleBrush = new(Color.Parse("#8B5CF6"));
    private static readonly SolidColorBrush OrangeBrush = new(Color.Parse("#EA580C"));

    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // One check covers null, a non-string value and the empty string before any lowercasing
        // happens.
        if (value is not string method || string.IsNullOrEmpty(method))
            return GrayBrush;

        // The exact arms compare against the lowercased string, and the Contains arms ignore case
        // on their own. Example: "XGBoost-LLM" becomes "xgboost-llm" and misses every exact arm.
        // It then hits the xgboost arm before the llm arm, giving GreenBrush. "manual" in any
        // casing gives GrayBrush, as does a name matching nothing.
        return method.ToLowerInvariant() switch
        {
            "manual" => GrayBrush,
            "rule" => BlueBrush,
            "history" or "recent" => CyanBrush,
            "similar" => CyanBrush,
            var m when m.Contains("xgboost", StringComparison.OrdinalIgnoreCase) => GreenBrush,
            var m when m.Contains("llm", StringComparison.OrdinalIgnoreCase) => PurpleBrush,
            var m when m.Contains("gemini", StringComparison.OrdinalIgnoreCase) => PurpleBrush,
            var m when m.Contains("openai", StringComparison.OrdinalIgnoreCase) => PurpleBrush,
            var m when m.Contains("gpt", StringComparison.OrdinalIgnoreCase) => PurpleBrush,
            var m when m.Contains("claude", StringComparison.OrdinalIgnoreCase) => PurpleBrush,
            var m when m.Contains("ollama", StringComparison.OrdinalIgnoreCase) => PurpleBrush,
            var m when m.Contains("transfer", StringComparison.OrdinalIgnoreCase) => OrangeBrush,
            var m when m.Contains("amazon", StringComparison.OrdinalIgnoreCase) => OrangeBrush,
            _ => GrayBrush
        };
    }

    /// <summary>
    /// Always throws, so this converter works only with one-way bindings.
    /// </summary>
    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }

    private static IBrush? GetBrush(string resourceKey)
    {
        if (Avalonia.Application.Current.TryGetResource(resourceKey, Avalonia.Application.Current.ActualThemeVariant, out var resource))
        {
            return resource as IBrush;
        }
        return null;
    }
}
