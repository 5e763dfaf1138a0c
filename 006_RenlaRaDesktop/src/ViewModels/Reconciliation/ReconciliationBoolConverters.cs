using System.Globalization;
using Avalonia.Data.Converters;
using FluentIcons.Common;
using RenlaRa.Desktop.Converters;

namespace RenlaRa.Desktop.ViewModels.Reconciliation;

/// <summary>
/// Difference colour on the reconciliation balance panel: success when balanced, error otherwise.
/// </summary>
public sealed class BoolToBalancedColorConverter : IValueConverter
{
    public static readonly BoolToBalancedColorConverter Instance = new();

    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true
            ? ThemeResources.Brush("SemanticSuccessBrush", "#16A34A")
            : ThemeResources.Brush("SemanticErrorBrush", "#DC2626");

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>
/// Background of the balanced/unbalanced badge: the muted success or error brush.
/// </summary>
public sealed class BoolToBalancedBackgroundConverter : IValueConverter
{
    public static readonly BoolToBalancedBackgroundConverter Instance = new();

    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true
            ? ThemeResources.Brush("SemanticSuccessMutedBrush", "#DCFCE7")
            : ThemeResources.Brush("SemanticErrorMutedBrush", "#FEE2E2");

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>
/// Badge icon: a check mark when balanced, a warning otherwise.
/// </summary>
public sealed class BoolToBalancedIconConverter : IValueConverter
{
    public static readonly BoolToBalancedIconConverter Instance = new();

    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true ? Symbol.CheckmarkCircle : Symbol.Warning;

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>
/// Badge text: "Balanced" or "Not balanced".
/// </summary>
public sealed class BoolToBalancedTextConverter : IValueConverter
{
    public static readonly BoolToBalancedTextConverter Instance = new();

    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true ? "Balanced" : "Not balanced";

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>
/// Label of the statement analysis button while the analysis runs and when it is idle.
/// </summary>
public sealed class BoolToAnalyzeTextConverter : IValueConverter
{
    public static readonly BoolToAnalyzeTextConverter Instance = new();

    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true ? "Analyzing..." : "Analyze";

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>
/// Label of the edit-parameters button while the edit dialog is open and when it is idle.
/// </summary>
public sealed class BoolToEditTextConverter : IValueConverter
{
    public static readonly BoolToEditTextConverter Instance = new();

    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true ? "Editing..." : "Edit";

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
