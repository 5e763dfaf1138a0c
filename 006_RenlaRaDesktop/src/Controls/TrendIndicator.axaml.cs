/*
 * A small Avalonia control that shows a signed money change with its percentage, a trend arrow and
 * a sign-based colour. Callers set the styled properties Value and Percentage. The icon, amount
 * text, percentage text and brush are read-only direct properties, computed from those inputs each
 * time they are read. OnPropertyChanged re-announces the computed properties when an input
 * changes, so bindings pick up the new values.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using FluentIcons.Avalonia.Fluent;
using FluentIcons.Common;

namespace RenlaRa.Desktop.Controls;

public partial class TrendIndicator : UserControl
{
    public static readonly StyledProperty<decimal> ValueProperty =
        AvaloniaProperty.Register<TrendIndicator, decimal>(nameof(Value));

    public static readonly StyledProperty<decimal> PercentageProperty =
        AvaloniaProperty.Register<TrendIndicator, decimal>(nameof(Percentage));

    public static readonly StyledProperty<bool> ShowAmountProperty =
        AvaloniaProperty.Register<TrendIndicator, bool>(nameof(ShowAmount), true);

    public static readonly StyledProperty<bool> ShowPercentageProperty =
        AvaloniaProperty.Register<TrendIndicator, bool>(nameof(ShowPercentage), true);

    public static readonly StyledProperty<string> PeriodLabelProperty =
        AvaloniaProperty.Register<TrendIndicator, string>(nameof(PeriodLabel), string.Empty);

    public static readonly StyledProperty<string> CurrencySymbolProperty =
        AvaloniaProperty.Register<TrendIndicator, string>(nameof(CurrencySymbol), "$");

    /// <summary>
    /// Registered with only a getter, so bindings can read these computed properties but never set
    /// them.
    /// </summary>
    public static readonly DirectProperty<TrendIndicator, Symbol> TrendIconProperty =
        AvaloniaProperty.RegisterDirect<TrendIndicator, Symbol>(nameof(TrendIcon), o => o.TrendIcon);

    public static readonly DirectProperty<TrendIndicator, string> FormattedAmountProperty =
        AvaloniaProperty.RegisterDirect<TrendIndicator, string>(nameof(FormattedAmount), o => o.FormattedAmount);

    public static readonly DirectProperty<TrendIndicator, string> FormattedPercentageProperty =
        AvaloniaProperty.RegisterDirect<TrendIndicator, string>(nameof(FormattedPercentage), o => o.FormattedPercentage);

    public static readonly DirectProperty<TrendIndicator, IBrush?> TrendBrushProperty =
        AvaloniaProperty.RegisterDirect<TrendIndicator, IBrush?>(nameof(TrendBrush), o => o.TrendBrush);

    public decimal Value
    {
        get => GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    public decimal Percentage
    {
        get => GetValue(PercentageProperty);
        set => SetValue(PercentageProperty, value);
    }

    public bool ShowAmount
    {
        get => GetValue(ShowAmountProperty);
        set => SetValue(ShowAmountProperty, value);
    }

    public bool ShowPercentage
    {
        get => GetValue(ShowPercentageProperty);
        set => SetValue(ShowPercentageProperty, value);
    }

    public string PeriodLabel
    {
        get => GetValue(PeriodLabelProperty);
        set => SetValue(PeriodLabelProperty, value);
    }

    public string CurrencySymbol
    {
        get => GetValue(CurrencySymbolProperty);
        set => SetValue(CurrencySymbolProperty, value);
    }

    /// <summary>
    /// A Value of exactly zero gets the circle-right arrow rather than an up or down trend.
    /// </summary>
    public Symbol TrendIcon => Value switch
    {
        > 0 => Symbol.ArrowTrending,
        < 0 => Symbol.ArrowTrendingDown,
        _ => Symbol.ArrowCircleRight
    };

    /// <summary>
    /// The sign is written by hand and the magnitude is formatted with N2 in the current culture.
    /// Under an English culture, -1234.5 with "$" gives "-$1,234.50", and zero gives "+$0.00".
    /// </summary>
    public string FormattedAmount => Value switch
    {
        var v when v >= 0 => $"+{CurrencySymbol}{Math.Abs(v):N2}",
        var v => $"-{CurrencySymbol}{Math.Abs(v):N2}"
    };

    /// <summary>
    /// Only non-negative values get an added plus sign. Negatives rely on the minus that N2
    /// produces, so -3.456 becomes "(-3.46%)".
    /// </summary>
    public string FormattedPercentage => Percentage switch
    {
        var p when p >= 0 => $"(+{p:N2}%)",
        var p => $"({p:N2}%)"
    };

    public IBrush? TrendBrush
    {
        get
        {
            var resourceKey = Value switch
            {
                > 0 => "MoneyPositiveBrush",
                < 0 => "MoneyNegativeBrush",
                _ => "MoneyNeutralBrush"
            };

            // The brush is looked up for the current theme variant on every read. It is null when
            // there is no application, the key is missing, or the resource is not an IBrush.
            if (Avalonia.Application.Current?.TryGetResource(resourceKey, Avalonia.Application.Current.ActualThemeVariant, out var resource) == true)
            {
                return resource as IBrush;
            }

            return null;
        }
    }

    public TrendIndicator()
    {
        InitializeComponent();
    }

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
        base.OnPropertyChanged(change);

        // Value affects the icon, amount and brush, while Percentage affects only the percentage
        // text.
        if (change.Property == ValueProperty || change.Property == PercentageProperty)
        {
            if (change.Property == ValueProperty)
            {
                // No earlier computed value is stored, so the current value is passed as both old
                // and new; the call exists only to notify bindings.
                RaisePropertyChanged(TrendIconProperty, TrendIcon, TrendIcon);
                RaisePropertyChanged(FormattedAmountProperty, FormattedAmount, FormattedAmount);
                RaisePropertyChanged(TrendBrushProperty, TrendBrush, TrendBrush);
            }
            else
            {
                RaisePropertyChanged(FormattedPercentageProperty, FormattedPercentage, FormattedPercentage);
            }

            // Asks for a redraw after the computed properties have been re-announced.
            InvalidateVisual();
        }
    }
}
