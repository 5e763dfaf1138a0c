/*
 * Shows a decimal amount as a currency string whose sign, symbol, size and colour come from styled
 * properties. Values like FormattedAmount, AmountBrush, FontSize and FontWeight are computed on
 * each read, so the OnPropertyChanged override turns styled-property changes into
 * INotifyPropertyChanged notifications for them. The control also listens to the static
 * FormatProvider.FormatSettingsChanged event from construction and while loaded, and re-raises
 * FormattedAmount when it fires. Brushes are looked up in application resources for the current
 * theme variant.
 */
using System;
using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using RenlaRa.Desktop.Services;

namespace RenlaRa.Desktop.Controls;

/// <summary>
/// Currency display control that formats and colors money amounts.
/// Positive, negative and zero amounts use separate theme brushes; formatting follows FormatProvider.
/// </summary>
public partial class MoneyDisplay : UserControl, System.ComponentModel.INotifyPropertyChanged
{
    /// <summary>
    /// Amount property. Null is displayed as zero.
    /// </summary>
    public static readonly StyledProperty<decimal?> AmountProperty =
        AvaloniaProperty.Register<MoneyDisplay, decimal?>(nameof(Amount), defaultValue: 0);

    /// <summary>
    /// Raised only through the private helper at the end, since the computed properties get no
    /// Avalonia change notification of their own.
    /// </summary>
    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

    public decimal? Amount
    {
        get => GetValue(AmountProperty);
        set => SetValue(AmountProperty, value);
    }

    /// <summary>
    /// Null maps to zero, so a null amount formats as 0.00 and takes the neutral brush.
    /// </summary>
    private decimal EffectiveAmount => Amount ?? 0;

    /// <summary>
    /// Show explicit + sign for positive values. Default false.
    /// </summary>
    public static readonly StyledProperty<bool> ShowSignProperty =
        AvaloniaProperty.Register<MoneyDisplay, bool>(nameof(ShowSign), defaultValue: false);

    public bool ShowSign
    {
        get => GetValue(ShowSignProperty);
        set => SetValue(ShowSignProperty, value);
    }

    /// <summary>
    /// Size variant for typography scale. Small = 14px inline, Large = 24px, Default = 16px.
    /// </summary>
    public static readonly StyledProperty<MoneySize> SizeProperty =
        AvaloniaProperty.Register<MoneyDisplay, MoneySize>(nameof(Size), defaultValue: MoneySize.Default);

    public MoneySize Size
    {
        get => GetValue(SizeProperty);
        set => SetValue(SizeProperty, value);
    }

    /// <summary>
    /// Color code amounts with the positive, negative and neutral money brushes.
    /// Default true. Set false to use TextPrimaryBrush only.
    /// </summary>
    public static readonly StyledProperty<bool> ColorCodeProperty =
        AvaloniaProperty.Register<MoneyDisplay, bool>(nameof(ColorCode), defaultValue: true);

    public bool ColorCode
    {
        get => GetValue(ColorCodeProperty);
        set => SetValue(ColorCodeProperty, value);
    }

    /// <summary>
    /// Currency symbol override. If null, uses FormatProvider.CurrencySymbol.
    /// </summary>
    public static readonly StyledProperty<string?> CurrencySymbolProperty =
        AvaloniaProperty.Register<MoneyDisplay, string?>(nameof(CurrencySymbol));

    public string? CurrencySymbol
    {
        get => GetValue(CurrencySymbolProperty);
        set => SetValue(CurrencySymbolProperty, value);
    }

    /// <summary>
    /// Any non-null override wins over the provider's symbol.
    /// </summary>
    private string EffectiveCurrencySymbol => CurrencySymbol ?? FormatProvider.CurrencySymbol;

    /// <summary>
    /// The formatted money string (read-only for inspection).
    /// </summary>
    public string FormattedAmount
    {
        get
        {
            decimal amount = EffectiveAmount;
            decimal abs = Math.Abs(amount);
            // Formatted with N2 under the current thread culture (two decimals, group separators);
            // only the symbol comes from FormatProvider.
            string magnitude = abs.ToString("N2");
            // A sign is written when ShowSign is set or the amount is negative, e.g. -1234.5 gives
            // "-" + symbol + "1,234.50" in an en-US culture, and 0 with ShowSign gives "+" because
            // zero counts as non-negative.
            bool showExplicitPlus = ShowSign || amount < 0;
            return showExplicitPlus
                ? (amount >= 0 ? "+" : "-") + EffectiveCurrencySymbol + magnitude
                : EffectiveCurrencySymbol + magnitude;
        }
    }

    /// <summary>
    /// Any unlisted enum value falls back to 16, the same as Default.
    /// </summary>
    public double FontSize => Size switch
    {
        MoneySize.XSmall => 12,
        MoneySize.Small => 14,
        MoneySize.Default => 16,
        MoneySize.Large => 24,
        MoneySize.Display => 36,
        _ => 16
    };

    public FontWeight FontWeight => Size switch
    {
        MoneySize.Large => FontWeight.SemiBold,
        MoneySize.Display => FontWeight.Bold,
        _ => FontWeight.Regular
    };

    public IBrush? AmountBrush
    {
        get
        {
            // With colour coding off, the sign of the amount is ignored.
            if (!ColorCode)
                return GetBrush("TextPrimaryBrush");

            decimal amount = EffectiveAmount;
            if (amount > 0) return GetBrush("MoneyPositiveBrush");
            if (amount < 0) return GetBrush("MoneyNegativeBrush");
            return GetBrush("MoneyNeutralBrush");
        }
    }

    private static IBrush? GetBrush(string resourceKey)
    {
        // Returns null when there is no current Application, the key is missing, or the resource
        // is not an IBrush.
        if (Avalonia.Application.Current?.TryGetResource(resourceKey, Avalonia.Application.Current.ActualThemeVariant, out var resource) == true)
            return resource as IBrush;
        return null;
    }

    public MoneyDisplay()
    {
        InitializeComponent();
        // Subscribing here means the handler is attached before the control is ever loaded.
        FormatProvider.FormatSettingsChanged += OnFormatSettingsChanged;
    }

    private void OnFormatSettingsChanged(object? sender, EventArgs e)
    {
        OnPropertyChanged(nameof(FormattedAmount));
    }

    protected override void OnLoaded(Avalonia.Interactivity.RoutedEventArgs e)
    {
        base.OnLoaded(e);
        // Removing first keeps exactly one subscription after the constructor's; removing an
        // unattached delegate is a no-op.
        FormatProvider.FormatSettingsChanged -= OnFormatSettingsChanged;
        FormatProvider.FormatSettingsChanged += OnFormatSettingsChanged;
    }

    protected override void OnUnloaded(Avalonia.Interactivity.RoutedEventArgs e)
    {
        base.OnUnloaded(e);
        // The static event would otherwise hold a reference to this control and keep it alive
        // after it leaves the visual tree.
        FormatProvider.FormatSettingsChanged -= OnFormatSettingsChanged;
    }

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
        base.OnPropertyChanged(change);

        // Amount, ShowSign and CurrencySymbol all re-raise both the text and the brush.
        if (change.Property == AmountProperty || change.Property == ShowSignProperty || change.Property == CurrencySymbolProperty)
        {
            OnPropertyChanged(nameof(FormattedAmount));
            OnPropertyChanged(nameof(AmountBrush));
        }

        if (change.Property == SizeProperty)
        {
            OnPropertyChanged(nameof(FontSize));
            OnPropertyChanged(nameof(FontWeight));
        }

        // ColorCode changes only the brush choice, not the text.
        if (change.Property == ColorCodeProperty)
        {
            OnPropertyChanged(nameof(AmountBrush));
        }
    }

    /// <summary>
    /// Every caller passes a name explicitly; CallerMemberName applies only to a call without an
    /// argument.
    /// </summary>
    private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
}
