/*
 * Chooses a brush for a notification severity taken from the first bound value. The severity picks
 * one of the four resource keys given to the constructor, and that key is looked up in the
 * application's resources for the current theme variant. A fixed hex color is used when the lookup
 * fails or finds something that is not a brush.
 */
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data.Converters;
using Avalonia.Media;
using RenlaRa.Desktop.Services;

namespace RenlaRa.Desktop.Controls;

internal class SeverityBrushConverter : IMultiValueConverter
{
    private readonly string _successKey;
    private readonly string _warningKey;
    private readonly string _errorKey;
    private readonly string _infoKey;

    public SeverityBrushConverter(string successKey, string warningKey, string errorKey, string infoKey)
    {
        _successKey = successKey;
        _warningKey = warningKey;
        _errorKey = errorKey;
        _infoKey = infoKey;
    }

    public object Convert(IList<object?> values, Type? targetType, object? parameter, CultureInfo culture)
    {
        // A null list, an empty list, or a first value that is not a NotificationSeverity all fall
        // back to Info.
        var severity = (values?.FirstOrDefault() as NotificationSeverity?) ?? NotificationSeverity.Info;
        var resourceKey = severity switch
        {
            NotificationSeverity.Success => _successKey,
            NotificationSeverity.Warning => _warningKey,
            NotificationSeverity.Error => _errorKey,
            _ => _infoKey,
        };
        if (App.Current?.TryFindResource(resourceKey, App.Current.ActualThemeVariant, out var resource) == true
            && resource is IBrush brush)
        {
            return brush;
        }

        // Each fallback call builds a new brush instead of reusing one.
        return severity switch
        {
            NotificationSeverity.Success => new SolidColorBrush(Color.Parse("#10B981")),
            NotificationSeverity.Warning => new SolidColorBrush(Color.Parse("#F59E0B")),
            NotificationSeverity.Error => new SolidColorBrush(Color.Parse("#EF4444")),
            _ => new SolidColorBrush(Color.Parse("#3B82F6")),
        };
    }
}
