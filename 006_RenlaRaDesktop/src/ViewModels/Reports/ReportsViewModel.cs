/*
 * Supplies small row view models for the reports screen and Avalonia converters that turn row
 * flags into backgrounds, font weights, margins and text brushes. The row models use the MVVM
 * toolkit's generated observable properties, and their display strings FormattedAmount and
 * AccountLast4 are recomputed on each read. Each converter is a stateless singleton reached
 * through Instance. The multi-value converters read their bindings by position as booleans, and
 * brushes are looked up from the running application's theme resources, falling back to
 * transparent.
 */
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LiveChartsCore;
using LiveChartsCore.Kernel;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Avalonia;
using LiveChartsCore.SkiaSharpView.Painting;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using RenlaRa.Desktop.Services;
using Serilog;
using SkiaSharp;

namespace RenlaRa.Desktop.ViewModels.Reports;

public partial class CashFlowLineItemViewModel : ViewModelBase
{
    [ObservableProperty]
    private string _category = string.Empty;

    [ObservableProperty]
    private decimal _amount;

    [ObservableProperty]
    private bool _isIncome;

    [ObservableProperty]
    private bool _isSubcategory;

    /// <summary>
    /// The sign prefix depends only on IsIncome, not on the sign of Amount, which is formatted with
    /// the current culture's currency format.
    /// </summary>
    public string FormattedAmount => IsIncome ? $"+{Amount:C}" : $"-{Amount:C}";
}

public class TransactionColumnSetOption
{
    public TransactionColumnSet Value { get; init; }
    public string DisplayName { get; init; } = string.Empty;
}

public class PdfTransactionScopeOption
{
    public PdfTransactionScope Value { get; init; }
    public string DisplayName { get; init; } = string.Empty;
}

public partial class TransactionRowViewModel : ViewModelBase
{
    [ObservableProperty]
    private DateOnly _date;

    [ObservableProperty]
    private string _payee = string.Empty;

    [ObservableProperty]
    private string _memo;

    /// <summary>
    /// AccountLast4 is computed rather than stored, so a change to AccountName must also raise a
    /// change notification for it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(AccountLast4))]
    private string _accountName;

    [ObservableProperty]
    private decimal _amount;

    /// <summary>
    /// Matches the last run of digits, allowing only non-digits after it up to the end. The
    /// instance is static, so every row shares it.
    /// </summary>
    private static readonly System.Text.RegularExpressions.Regex TrailingDigitsRegex = new(@"(\d+)\D*$", System.Text.RegularExpressions.RegexOptions.Compiled);

    public string AccountLast4
    {
        get
        {
            var name = AccountName;
            if (string.IsNullOrWhiteSpace(name))
            {
                return string.Empty;
            }

            // For "Visa 1234-5678" the match starts at "5678", because from "1234" the remaining
            // "5678" stops \D* from reaching the end.
            var match = TrailingDigitsRegex.Match(name);
            if (match.Success)
            {
                var digits = match.Groups[1].Value;
                // Runs longer than four keep their last four digits, such as "123456" giving
                // "3456". Shorter runs are returned whole, such as "12".
                return digits.Length >= 4 ? digits[^4..] : digits;
            }

            // A name with no digits falls back to its last four characters, such as "Savings"
            // giving "ings".
            var trimmed = name.Trim();
            return trimmed.Length > 4 ? trimmed[^4..] : trimmed;
        }
    }
}

public class ComparisonRowBackgroundConverter : Avalonia.Data.Converters.IMultiValueConverter
{
    public static readonly ComparisonRowBackgroundConverter Instance = new();

    public object Convert(IList<object> values, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        // The bindings are read in order as income, category, subcategory and total-net flags.
        // Fewer than four bindings leave no background.
        if (values.Count < 4)
        {
            return Avalonia.Media.Brushes.Transparent;
        }

        var isIncome = values[0] is bool b1 && b1;
        var isCategory = values[1] is bool b2 && b2;
        var isSubcategory = values[2] is bool b3 && b3;
        var isTotalNet = values[3] is bool b4 && b4;

        // Category wins over every other flag. A row that is both income and subcategory gets the
        // secondary brush, because the subcategory check comes last.
        if (isCategory)
        {
            return GetBrush("BackgroundTertiaryBrush");
        }

        if (isIncome || isTotalNet)
        {
            return GetBrush("BackgroundSecondaryBrush");
        }

        if (isSubcategory)
        {
            return GetBrush("BackgroundTertiaryBrush");
        }

        return Avalonia.Media.Brushes.Transparent;
    }

    private static Avalonia.Media.IBrush GetBrush(string key)
    {
        var app = Avalonia.Application.Current;
        // The lookup uses the current theme variant, so the brush follows the active light or dark
        // theme at conversion time. A missing key or a resource that is not a brush gives
        // transparent.
        if (app != null && app.TryGetResource(key, app.ActualThemeVariant, out var res) && res is Avalonia.Media.IBrush brush)
        {
            return brush;
        }
        return Avalonia.Media.Brushes.Transparent;
    }
}

public class ComparisonFontWeightConverter : Avalonia.Data.Converters.IMultiValueConverter
{
    public static readonly ComparisonFontWeightConverter Instance = new();

    public object Convert(IList<object> values, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        if (values.Count < 4)
        {
            return Avalonia.Media.FontWeight.Normal;
        }

        var isIncome = values[0] is bool b1 && b1;
        var isCategory = values[1] is bool b2 && b2;
        var isSubcategory = values[2] is bool b3 && b3;
        var isTotalNet = values[3] is bool b4 && b4;

        // Any one true flag makes the row semibold.
        return (isIncome || isCategory || isSubcategory || isTotalNet)
            ? Avalonia.Media.FontWeight.SemiBold
            : Avalonia.Media.FontWeight.Normal;
    }
}

public class IndentToMarginConverter : Avalonia.Data.Converters.IValueConverter
{
    public static readonly IndentToMarginConverter Instance = new();

    public object Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        // A value that is not an int counts as level zero. Level 2 gives a left margin of 24.
        var indent = value is int i ? i : 0;
        // 12px per indent level
        return new Avalonia.Thickness(indent * 12, 0, 0, 0);
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture) => throw new NotSupportedException();
}

public class IsHeaderConverter : Avalonia.Data.Converters.IMultiValueConverter
{
    public static readonly IsHeaderConverter Instance = new();

    public object Convert(IList<object> values, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        if (values.Count < 2)
        {
            return false;
        }

        // Returns true when either of the first two bindings is true.
        return (values[0] is bool b1 && b1) || (values[1] is bool b2 && b2);
    }
}

public class NegativeAmountBrushConverter : Avalonia.Data.Converters.IValueConverter
{
    public static readonly NegativeAmountBrushConverter Instance = new();

    public object Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        var isNegative = value is bool b && b;
        // A negative value always uses the error brush, whatever the parameter.
        if (isNegative)
        {
            return GetBrush("SemanticErrorBrush");
        }

        var param = parameter as string;
        // The "PY" parameter selects the secondary text brush for values that are not negative.
        if (param == "PY")
        {
            return GetBrush("TextSecondaryBrush");
        }

        return GetBrush("TextPrimaryBrush");
    }

    private static Avalonia.Media.IBrush GetBrush(string key)
    {
        var app = Avalonia.Application.Current;
        if (app != null && app.TryGetResource(key, app.ActualThemeVariant, out var res) && res is Avalonia.Media.IBrush brush)
        {
            return brush;
        }
        return Avalonia.Media.Brushes.Transparent;
    }

    /// <summary>
    /// The conversion is one-way and only works for display bindings.
    /// </summary>
    public object ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture) => throw new NotSupportedException();
}
