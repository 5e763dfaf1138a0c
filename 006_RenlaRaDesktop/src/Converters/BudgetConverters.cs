/*
 * Exposes shared instances of two one-way brush converters for budget views: one colors income
 * items, the other colors a variance by its sign. Both look up brushes in the current
 * application's resources for the active theme variant and fall back to fixed colors.
 */
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace RenlaRa.Desktop.Converters;

public static class BudgetConverters
{
    public static readonly IValueConverter IncomeToBrushConverter = new IncomeToBrushValueConverter();
    public static readonly IValueConverter VarianceColorConverter = new VarianceColorValueConverter();
}

public class IncomeToBrushValueConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        // Only a boxed true marks income; false, null and other types all get the primary text
        // brush.
        if (value is bool isIncome && isIncome)
        {
            return TryGetBrush("SemanticPositiveBrush")
                   ?? new SolidColorBrush(Color.Parse("#10B981"));
        }

        return TryGetBrush("TextPrimaryBrush")
               ?? new SolidColorBrush(Colors.White);
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }

    private static IBrush? TryGetBrush(string key)
    {
        // Comparing with true turns the nullable result of the ?. call into a bool, so a missing
        // Application, a missing key and a non-brush resource each yield null.
        return Avalonia.Application.Current?.TryGetResource(key, Avalonia.Application.Current.ActualThemeVariant, out var resource) == true
               && resource is IBrush brush
            ? brush
            : null;
    }
}

public class VarianceColorValueConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        // Only a decimal is tested: 12.5m gives the positive brush, -3m the error brush, and 0m or
        // a double such as 12.5 falls through to the secondary brush.
        if (value is decimal variance)
        {
            if (variance > 0)
            {
                return TryGetBrush("SemanticPositiveBrush")
                       ?? new SolidColorBrush(Color.Parse("#10B981"));
            }

            if (variance < 0)
            {
                return TryGetBrush("SemanticErrorBrush")
                       ?? new SolidColorBrush(Color.Parse("#EF4444"));
            }
        }

        return TryGetBrush("TextSecondaryBrush")
               ?? new SolidColorBrush(Colors.Gray);
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }

    private static IBrush? TryGetBrush(string key)
    {
        return Avalonia.Application.Current?.TryGetResource(key, Avalonia.Application.Current.ActualThemeVariant, out var resource) == true
               && resource is IBrush brush
            ? brush
            : null;
    }
}
