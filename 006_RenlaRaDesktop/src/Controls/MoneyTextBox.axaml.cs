/*
 * A money entry control wraps an inner TextBox, found by name once the control has loaded, and
 * shows the bound decimal Value formatted as N2 in the current culture, leaving the box blank for
 * zero. While the inner box has focus, _isEditing stops Value changes from rewriting the text.
 * Losing focus or pressing Enter parses the text, with currency symbols and group separators
 * removed, and writes the result back to Value; if parsing fails, the last valid value comes back.
 * When AllowNegative is false, both parsing and display use the absolute value.
 */
using Avalonia.Controls;
using Avalonia.Input;
using RenlaRa.Desktop.Services;
using Avalonia.Media;
using System.Globalization;

namespace RenlaRa.Desktop.Controls;

public partial class MoneyTextBox : UserControl
{
    /// <summary>
    /// Set from the inner box's GotFocus until LostFocus or Enter; while true, outside Value
    /// changes neither update _lastValidValue nor replace what the user is typing.
    /// </summary>
    private bool _isEditing;
    /// <summary>
    /// Restored by CommitValue when the text fails to parse; refreshed on each successful commit
    /// and on each Value change made outside editing.
    /// </summary>
    private decimal _lastValidValue;
    private TextBox? _innerTextBox;

    /// <summary>
    /// Two-way by default, so a bound source receives committed amounts; the default 0 displays as
    /// an empty box.
    /// </summary>
    public static readonly Avalonia.StyledProperty<decimal> ValueProperty =
        Avalonia.AvaloniaProperty.Register<MoneyTextBox, decimal>(nameof(Value), 0m, defaultBindingMode: Avalonia.Data.BindingMode.TwoWay);

    public decimal Value
    {
        get => GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    public static readonly Avalonia.StyledProperty<bool> AllowNegativeProperty =
        Avalonia.AvaloniaProperty.Register<MoneyTextBox, bool>(nameof(AllowNegative));

    public bool AllowNegative
    {
        get => GetValue(AllowNegativeProperty);
        set => SetValue(AllowNegativeProperty, value);
    }

    public static readonly Avalonia.StyledProperty<string> WatermarkProperty =
        Avalonia.AvaloniaProperty.Register<MoneyTextBox, string>(nameof(Watermark), "0.00");

    public string Watermark
    {
        get => GetValue(WatermarkProperty);
        set => SetValue(WatermarkProperty, value);
    }

    public static readonly Avalonia.StyledProperty<bool> IsReadOnlyProperty =
        Avalonia.AvaloniaProperty.Register<MoneyTextBox, bool>(nameof(IsReadOnly));

    public bool IsReadOnly
    {
        get => GetValue(IsReadOnlyProperty);
        set => SetValue(IsReadOnlyProperty, value);
    }

    public static readonly new Avalonia.StyledProperty<bool> IsEnabledProperty =
        Avalonia.AvaloniaProperty.Register<MoneyTextBox, bool>(nameof(IsEnabled), true);

    public MoneyTextBox()
    {
        InitializeComponent();
    }

    protected override void OnLoaded(Avalonia.Interactivity.RoutedEventArgs e)
    {
        base.OnLoaded(e);
        SetupInnerTextBox();
    }

    /// <summary>
    /// OnLoaded can run again if the control is reattached, so the early return keeps handlers from
    /// being subscribed twice; if no InnerTextBox exists, the field stays null and every later
    /// method returns early.
    /// </summary>
    private void SetupInnerTextBox()
    {
        if (_innerTextBox is not null) return;

        _innerTextBox = this.FindControl<TextBox>("InnerTextBox");
        if (_innerTextBox == null) return;

        _innerTextBox.GotFocus += InnerTextBox_GotFocus;
        _innerTextBox.LostFocus += InnerTextBox_LostFocus;
        _innerTextBox.KeyDown += InnerTextBox_KeyDown;
        _innerTextBox.PastingFromClipboard += InnerTextBox_Paste;
        _innerTextBox.PropertyChanged += OnInnerPropertyChanged;
        UpdateDisplayText();

        UpdateCaretVisibility();
    }

    private void OnInnerPropertyChanged(object? sender, Avalonia.AvaloniaPropertyChangedEventArgs args)
    {
        if (args.Property == TextBox.TextProperty || args.Property == Avalonia.Input.InputElement.IsFocusedProperty)
        {
            UpdateCaretVisibility();
        }
    }

    private void UpdateCaretVisibility()
    {
        if (_innerTextBox == null) return;

        bool isEmpty = string.IsNullOrEmpty(_innerTextBox.Text);
        bool isFocused = _innerTextBox.IsFocused;

        // The caret is made transparent only while the box is empty and unfocused; in every other
        // state ClearValue restores whatever brush the style supplies.
        if (isEmpty && !isFocused)
        {
            _innerTextBox.CaretBrush = Avalonia.Media.Brushes.Transparent;
        }
        else
        {
            _innerTextBox.ClearValue(TextBox.CaretBrushProperty);
        }
    }

    protected override void OnPropertyChanged(Avalonia.AvaloniaPropertyChangedEventArgs change)
    {
        base.OnPropertyChanged(change);
        if (change.Property == ValueProperty && !_isEditing)
        {
            _lastValidValue = Value;
            UpdateDisplayText();
        }
    }

    private void UpdateDisplayText()
    {
        if (_innerTextBox is null) return;
        // Zero maps to empty text so the watermark shows; for example, -1234.5 with AllowNegative
        // false displays as 1,234.50 under en-US.
        if (Value == 0)
        {
            _innerTextBox.Text = "";
        }
        else
        {
            _innerTextBox.Text = AllowNegative
                ? Value.ToString("N2", CultureInfo.CurrentCulture)
                : Math.Abs(Value).ToString("N2", CultureInfo.CurrentCulture);
        }
    }

    private string GetCurrentText()
    {
        return _innerTextBox?.Text ?? "";
    }

    /// <summary>
    /// Traced under en-US, "$1,234.50" becomes "1234.50" and parses to 1234.50. Text that is empty
    /// after stripping counts as a successful 0. Text such as "abc" fails and yields
    /// _lastValidValue. With AllowNegative false, "-5" yields 5.
    /// </summary>
    private bool TryParseInput(out decimal result)
    {
        string text = GetCurrentText();

        // Remove common currency symbols and formatting
        string currencySymbol = FormatProvider.CurrencySymbol;
        // Group separators of the current culture are stripped and the rest is parsed with the
        // current culture, matching the format used for display.
        string groupSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator;
        text = text.Replace(currencySymbol, "").Replace("$", "").Replace("€", "").Replace("£", "").Replace("¥", "").Replace(groupSeparator, "").Replace(" ", "").Trim();

        if (string.IsNullOrEmpty(text))
        {
            result = 0;
            return true;
        }

        if (decimal.TryParse(text, NumberStyles.Number, CultureInfo.CurrentCulture, out result))
        {
            if (!AllowNegative) result = Math.Abs(result);
            return true;
        }

        result = _lastValidValue;
        return false;
    }

    private void CommitValue()
    {
        if (TryParseInput(out decimal parsed))
        {
            Value = parsed;
            _lastValidValue = parsed;
        }
        else
        {
            Value = _lastValidValue;
        }
        // Setting Value only raises a change when the value differs, so this call is what
        // reformats text like "1234.5" when Value already holds 1234.5.
        UpdateDisplayText();
    }

    #region Event Handlers

    private void InnerTextBox_GotFocus(object? sender, Avalonia.Input.FocusChangedEventArgs e)
    {
        _isEditing = true;
    }

    private void InnerTextBox_LostFocus(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // Cleared before committing so the Value change inside CommitValue passes the guard in
        // OnPropertyChanged and updates _lastValidValue and the text.
        _isEditing = false;
        CommitValue();
    }

    private void InnerTextBox_KeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            _isEditing = false;
            CommitValue();
            // Moving focus also raises LostFocus, which commits a second time on the already
            // formatted text and gives the same value.
            if (sender is TextBox tb && TopLevel.GetTopLevel(tb)?.FocusManager?.FindNextElement(NavigationDirection.Next) is
                    InputElement next)
            {
                next.Focus();
            }
            e.Handled = true;
        }
    }

    /// <summary>
    /// Posted at Input priority so the cleanup runs after the paste has been applied to the text.
    /// Only currency symbols are removed here; group separators stay until TryParseInput, and the
    /// caret is moved to the end of the cleaned text.
    /// </summary>
    private void InnerTextBox_Paste(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // Handle paste - clean the pasted content
        Avalonia.Threading.Dispatcher.UIThread.Post(() =>
        {
            if (_innerTextBox is null || !_isEditing) return;
            string text = _innerTextBox.Text ?? "";
            string currencySymbol = FormatProvider.CurrencySymbol;
            string cleaned = text.Replace(currencySymbol, "").Replace("$", "").Replace("€", "").Replace("£", "").Replace("¥", "").Trim();
            if (cleaned != text)
            {
                _innerTextBox.Text = cleaned;
                _innerTextBox.CaretIndex = cleaned.Length;
            }
        }, Avalonia.Threading.DispatcherPriority.Input);
    }

    #endregion

    #region Public API

    public void FocusInput()
    {
        _innerTextBox?.Focus(Avalonia.Input.NavigationMethod.Pointer);
    }

    #endregion
}
