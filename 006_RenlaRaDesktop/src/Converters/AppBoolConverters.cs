using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;
using FluentIcons.Common;

namespace RenlaRa.Desktop.Converters;

/// <summary>
/// True gives the accent background of a selected period button, false a transparent one.
/// </summary>
public class BoolToAccentConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true ? ThemeResources.Brush("AccentPrimaryBrush", "#0078D4") : Brushes.Transparent;

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>
/// Text colour to match <see cref="BoolToAccentConverter"/>: on-accent text when selected,
/// secondary text otherwise.
/// </summary>
public class BoolToSelectedTextConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true
            ? ThemeResources.Brush("TextOnAccentBrush", "#FFFFFF")
            : ThemeResources.Brush("TextSecondaryBrush", "#6B7280");

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>
/// Background of a selected row: the selection surface when true, transparent otherwise.
/// </summary>
public class BoolToSelectedBackgroundConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true ? ThemeResources.Brush("SurfaceSelectedBrush", "#E5F1FB") : Brushes.Transparent;

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>
/// Fill of a theme swatch's selection dot: the accent colour when that theme is chosen,
/// transparent otherwise.
/// </summary>
public class BoolToFillConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true ? ThemeResources.Brush("AccentPrimaryBrush", "#0078D4") : Brushes.Transparent;

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>
/// Up chevron while a section is expanded (click collapses it), down chevron while collapsed.
/// </summary>
public class BoolToChevronConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true ? Symbol.ChevronUp : Symbol.ChevronDown;

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>
/// Tooltip of the sidebar toggle: what a click does in the sidebar's current state.
/// </summary>
public class BoolToCollapseTooltipConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true ? "Collapse sidebar" : "Expand sidebar";

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>
/// SemiBold text for a highlighted (true) item, Normal otherwise.
/// </summary>
public class BoolToFontWeightConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true ? FontWeight.SemiBold : FontWeight.Normal;

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>
/// Menu header for the account list visibility toggle: true means the account shows in the list,
/// so the command offered hides it.
/// </summary>
public class BoolToHideTextConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true ? "Hide from List" : "Show in List";

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>
/// Icon for the same menu item as <see cref="BoolToHideTextConverter"/>.
/// </summary>
public class BoolToHideIconConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true ? Symbol.EyeOff : Symbol.Eye;

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>
/// Icon of a payee's hide toggle from IsHidden: a hidden payee offers "show" (eye), a visible one
/// offers "hide" (crossed eye).
/// </summary>
public class BoolToHideSymbolConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true ? Symbol.Eye : Symbol.EyeOff;

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>
/// Tooltip of a payee's hide toggle from IsHidden.
/// </summary>
public class BoolToHideToggleTipConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true ? "Unhide payee" : "Hide payee";

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>
/// Dims a hidden item (true) to half opacity; anything else is fully opaque.
/// </summary>
public class BoolToOpacityConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true ? 0.5 : 1.0;

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>
/// Converts a bool IsExpense flag (inverted) to the income button's tint: false (income) gives the
/// positive-money background, otherwise Transparent. The counterpart of
/// <see cref="BoolToExpenseBackgroundConverter"/>.
/// </summary>
public class BoolToIncomeBackgroundConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is false
            ? ThemeResources.Brush("MoneyPositiveBackgroundBrush", "#DCFCE7")
            : Brushes.Transparent;

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>
/// Money colour from a "positive" flag: true gives the positive-money brush, false the
/// negative-money brush.
/// </summary>
public class BoolToMoneyColorConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true
            ? ThemeResources.Brush("MoneyPositiveBrush", "#16A34A")
            : ThemeResources.Brush("MoneyNegativeBrush", "#DC2626");

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>
/// Background of a reconciliation row: tinted green once matched, transparent otherwise.
/// </summary>
public class BoolToReconciliationRowBackgroundConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true ? ThemeResources.Brush("SemanticSuccessMutedBrush", "#DCFCE7") : Brushes.Transparent;

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>
/// Icon for whether a statement is attached: a checked document when true, a plain one otherwise.
/// </summary>
public class BoolToStatementIconConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true ? Symbol.DocumentCheckmark : Symbol.Document;

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>
/// "Yes" for true, "No" for anything else.
/// </summary>
public class BoolToYesNoConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true ? "Yes" : "No";

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is string s && s.Equals("Yes", StringComparison.OrdinalIgnoreCase);
}

/// <summary>
/// Dot colour for a provider's availability: green when available, muted grey otherwise.
/// </summary>
public class BoolToAvailabilityColorValueConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true
            ? ThemeResources.Brush("SemanticSuccessBrush", "#10B981")
            : ThemeResources.Brush("TextTertiaryBrush", "#94A3B8");

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>
/// Colour of the reconciliation difference: success when balanced, error otherwise.
/// </summary>
public class IsBalancedToColorConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true
            ? ThemeResources.Brush("SemanticSuccessBrush", "#10B981")
            : ThemeResources.Brush("SemanticErrorBrush", "#EF4444");

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
