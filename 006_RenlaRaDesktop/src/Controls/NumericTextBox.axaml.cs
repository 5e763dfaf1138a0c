/*
 * Edits a decimal Value, which binds two-way by default, through an inner TextBox named
 * "InnerTextBox" that is found and hooked once the control loads. While that box has focus,
 * _isEditing stops Value changes from overwriting the typed text. The text is parsed and committed
 * only when focus leaves or Enter is pressed. Display and parsing both use the current culture,
 * with precision set by DecimalPlaces and grouping by UseThousandSeparator. Zero shows as an empty
 * box, and text that fails to parse reverts to the last valid value.
 */
using System;
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;

namespace RenlaRa.Desktop.Controls;

public partial class NumericTextBox : UserControl
{
    public static readonly StyledProperty<decimal> ValueProperty =
        AvaloniaProperty.Register<NumericTextBox, decimal>(nameof(Value), defaultValue: 0m,
            defaultBindingMode: Avalonia.Data.BindingMode.TwoWay);

    public static readonly StyledProperty<int> DecimalPlacesProperty =
        AvaloniaProperty.Register<NumericTextBox, int>(nameof(DecimalPlaces), defaultValue: 2);

    public static readonly StyledProperty<bool> AllowNegativeProperty =
        AvaloniaProperty.Register<NumericTextBox, bool>(nameof(AllowNegative), defaultValue: false);

    public static readonly StyledProperty<string> WatermarkProperty =
        AvaloniaProperty.Register<NumericTextBox, string>(nameof(Watermark), defaultValue: "0");

    public static readonly StyledProperty<bool> UseThousandSeparatorProperty =
        AvaloniaProperty.Register<NumericTextBox, bool>(nameof(UseThousandSeparator), defaultValue: true);

    public static readonly StyledProperty<bool> IsReadOnlyProperty =
        AvaloniaProperty.Register<NumericTextBox, bool>(nameof(IsReadOnly), defaultValue: false);

    public decimal Value
    {
        get => GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    public int DecimalPlaces
    {
        get => GetValue(DecimalPlacesProperty);
        set => SetValue(DecimalPlacesProperty, value);
    }

    public bool AllowNegative
    {
        get => GetValue(AllowNegativeProperty);
        set => SetValue(AllowNegativeProperty, value);
    }

    public string Watermark
    {
        get => GetValue(WatermarkProperty);
        set => SetValue(WatermarkProperty, value);
    }

    public bool UseThousandSeparator
    {
        get => GetValue(UseThousandSeparatorProperty);
        set => SetValue(UseThousandSeparatorProperty, value);
    }

    public bool IsReadOnly
    {
        get => GetValue(IsReadOnlyProperty);
        set => SetValue(IsReadOnlyProperty, value);
    }

    /// <summary>
    /// Set when the inner box gains focus and cleared before each commit, so the Value change made
    /// by CommitValue goes through OnPropertyChanged.
    /// </summary>
    private bool _isEditing;
    /// <summary>
    /// Restored when parsing fails; kept in step with outside Value changes and with successful
    /// commits.
    /// </summary>
    private decimal _lastValidValue;
    private TextBox? _innerTextBox;

    public NumericTextBox()
    {
        InitializeComponent();
    }

    protected override void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);
        SetupInnerTextBox();
    }

    private void SetupInnerTextBox()
    {
        // Stops handlers from being attached a second time if OnLoaded runs again.
        if (_innerTextBox != null) return;

        _innerTextBox = this.FindControl<TextBox>("InnerTextBox");
        // Without the named box the control does nothing, and every other method checks for null.
        if (_innerTextBox == null) return;

        _innerTextBox.GotFocus += InnerTextBox_GotFocus;
        _innerTextBox.LostFocus += InnerTextBox_LostFocus;
        _innerTextBox.KeyDown += InnerTextBox_KeyDown;
        _innerTextBox.PastingFromClipboard += InnerTextBox_Paste;

        UpdateDisplayText();
    }

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
        base.OnPropertyChanged(change);

        // Outside changes made while the user types leave the text alone and are replaced by the
        // next commit.
        if (change.Property == ValueProperty && !_isEditing)
        {
            _lastValidValue = Value;
            UpdateDisplayText();
        }
    }

    /// <summary>
    /// With DecimalPlaces 2, "N2" shows 1234.5 as "1,234.50" under a comma-grouping culture, while
    /// "F2" shows "1234.50".
    /// </summary>
    private string GetFormatString()
    {
        if (UseThousandSeparator)
            return $"N{DecimalPlaces}";
        return $"F{DecimalPlaces}";
    }

    private void UpdateDisplayText()
    {
        if (_innerTextBox == null) return;

        // When value is 0, show empty
        if (Value == 0m)
        {
            _innerTextBox.Text = "";
            return;
        }

        var format = GetFormatString();
        // When negatives are not allowed, a negative bound Value is shown as its absolute value,
        // but Value itself changes only on commit.
        _innerTextBox.Text = AllowNegative
            ? Value.ToString(format, CultureInfo.CurrentCulture)
            : Math.Abs(Value).ToString(format, CultureInfo.CurrentCulture);
    }

    private string GetCurrentText()
    {
        return _innerTextBox?.Text ?? "";
    }

    private bool TryParseInput(out decimal result)
    {
        var text = GetCurrentText();

        // Strip all formatting characters: thousand separators, spaces, and percent signs
        var groupSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator;
        // This check is needed because string.Replace throws on an empty oldValue.
        if (groupSeparator.Length > 0)
            text = text.Replace(groupSeparator, "");
        text = text.Replace(" ", "")
                    .Replace("%", "")
                    .Trim();

        // Empty input commits as zero, matching how zero is displayed.
        if (string.IsNullOrEmpty(text))
        {
            result = 0m;
            return true;
        }

        // Parsing uses the current culture, matching the display, so its decimal point is read back.
        // Group separators are stripped before this point, so "1,234.50" parses as 1234.50 under a
        // culture whose group separator is a comma.
        if (decimal.TryParse(text, NumberStyles.Number, CultureInfo.CurrentCulture, out result))
        {
            // For example, with DecimalPlaces 2, "-2.345" becomes 2.345 and then rounds away from
            // zero to 2.35, so the minus sign is dropped rather than rejected.
            if (!AllowNegative)
                result = Math.Abs(result);

            // Round to configured decimal places
            result = Math.Round(result, DecimalPlaces, MidpointRounding.AwayFromZero);
            return true;
        }

        // Text such as "abc" returns false and hands back the last valid value.
        result = _lastValidValue;
        return false;
    }

    private void CommitValue()
    {
        if (TryParseInput(out var parsed))
        {
            Value = parsed;
            _lastValidValue = parsed;
        }
        else
        {
            // Setting the same value raises no property change, so the reformat below is what puts
            // the old text back.
            Value = _lastValidValue;
        }
        // Called explicitly because an unchanged Value raises no change event, yet the text still
        // needs formatting, for example "1234.5" becoming "1,234.50".
        UpdateDisplayText();
    }

    private void InnerTextBox_GotFocus(object? sender, FocusChangedEventArgs e)
    {
        _isEditing = true;
    }

    private void InnerTextBox_LostFocus(object? sender, RoutedEventArgs e)
    {
        _isEditing = false;
        CommitValue();
    }

    private void InnerTextBox_KeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            // Moving focus afterwards raises LostFocus, which commits again from the text that has
            // just been formatted.
            _isEditing = false;
            CommitValue();
            // Move focus to next control
            if (sender is TextBox tb)
            {
                var next = TopLevel.GetTopLevel(tb)?.FocusManager?.FindNextElement(NavigationDirection.Next);
                (next as InputElement)?.Focus();
            }
            // Marks Enter as handled so that no other handler acts on it.
            e.Handled = true;
        }
    }

    private void InnerTextBox_Paste(object? sender, RoutedEventArgs e)
    {
        // Posted at Input priority so that the cleanup reads the box after the pasted text has
        // been inserted.
        Dispatcher.UIThread.Post(() =>
        {
            if (_innerTextBox == null) return;
            // After paste, strip percent signs and surrounding whitespace
            if (!_isEditing) return;

            var text = _innerTextBox.Text ?? "";
            var cleaned = text.Replace("%", "").Trim();
            if (cleaned != text)
            {
                _innerTextBox.Text = cleaned;
                // Puts the caret at the end of the cleaned text.
                _innerTextBox.CaretIndex = cleaned.Length;
            }
        }, DispatcherPriority.Input);
    }

    public void FocusInput()
    {
        // Does nothing before the control has loaded, because the inner box is only looked up in
        // OnLoaded.
        _innerTextBox?.Focus(NavigationMethod.Pointer);
    }
}
