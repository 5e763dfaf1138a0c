using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;
using RenlaRa.Desktop.Converters;

namespace RenlaRa.Desktop.ViewModels.Setup;

/// <summary>
/// Blue border for the AI option card whose mode (the parameter) is the chosen one, transparent
/// for the others, like SelectionBorderConverter does for the flag-bound cards.
/// </summary>
public class AIModeSelectedConverter : IValueConverter
{
    public static readonly AIModeSelectedConverter Instance = new();

    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value != null && value.Equals(parameter)
            ? new SolidColorBrush(Color.Parse("#0078D4"), 1.0)
            : Brushes.Transparent;

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>
/// The connection test's message in the success colour when it passed, the error colour when not.
/// </summary>
public class TestResultColorConverter : IValueConverter
{
    public static readonly TestResultColorConverter Instance = new();

    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true
            ? ThemeResources.Brush("SemanticSuccessBrush", "#22C55E")
            : ThemeResources.Brush("SemanticErrorBrush", "#EF4444");

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
