/*
 * An Avalonia control that edits a money value as an unsigned Amount plus a separate IsExpense
 * sign flag, with SignedAmount combining the two. Amount and DisplayText are kept in step in both
 * directions, and _isEditing picks the direction: while the text box has focus, typed text is
 * parsed into Amount; otherwise Amount changes reformat the text. Losing focus or pressing Enter
 * commits the edit by parsing and then reformatting. KeyDown filtering limits typing to digits,
 * one period and editing keys.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace RenlaRa.Desktop.Controls;

/// <summary>
/// Reusable Money Input with prominent +/- toggle.
/// </summary>
public partial class MoneyInput : UserControl
{
    public static readonly StyledProperty<decimal> AmountProperty =
        AvaloniaProperty.Register<MoneyInput, decimal>(
            nameof(Amount),
            defaultValue: 0m,
            defaultBindingMode: Avalonia.Data.BindingMode.TwoWay);

    public static readonly StyledProperty<bool> IsExpenseProperty =
        AvaloniaProperty.Register<MoneyInput, bool>(
            nameof(IsExpense),
            defaultValue: true,
            defaultBindingMode: Avalonia.Data.BindingMode.TwoWay);

    public static readonly StyledProperty<bool> ShowSignToggleProperty =
        AvaloniaProperty.Register<MoneyInput, bool>(
            nameof(ShowSignToggle),
            defaultValue: true,
            defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

    public static readonly StyledProperty<string> DisplayTextProperty =
        AvaloniaProperty.Register<MoneyInput, string>(
            nameof(DisplayText),
            defaultValue: "0.00",
            defaultBindingMode: Avalonia.Data.BindingMode.TwoWay);

    /// <summary>
    /// True from GotFocus until LostFocus or Enter, so the text is not reformatted under the user's
    /// cursor while typing.
    /// </summary>
    private bool _isEditing = false;

    public decimal Amount
    {
        get => GetValue(AmountProperty);
        set => SetValue(AmountProperty, value);
    }

    /// <summary>
    /// true = expense = negative, false = income = positive
    /// </summary>
    public bool IsExpense
    {
        get => GetValue(IsExpenseProperty);
        set => SetValue(IsExpenseProperty, value);
    }

    public bool ShowSignToggle
    {
        get => GetValue(ShowSignToggleProperty);
        set => SetValue(ShowSignToggleProperty, value);
    }

    /// <summary>
    /// Display text shown in the text box (the unsigned amount)
    /// </summary>
    public string DisplayText
    {
        get => GetValue(DisplayTextProperty);
        set => SetValue(DisplayTextProperty, value);
    }

    /// <summary>
    /// The signed amount: + for income/positive, - for expense/negative
    /// </summary>
    public decimal SignedAmount
    {
        // Abs makes the sign follow IsExpense alone, so a bound Amount of -5 with IsExpense false
        // still reads as 5.
        get => IsExpense ? -Math.Abs(Amount) : Math.Abs(Amount);
        set
        {
            // Splits the value, so -12.5 gives Amount 12.5 and IsExpense true, while 0 gives
            // IsExpense false.
            Amount = Math.Abs(value);
            IsExpense = value < 0;
        }
    }

    public MoneyInput()
    {
        InitializeComponent();
        UpdateDisplayText();
    }

    protected override void OnPointerPressed(Avalonia.Input.PointerPressedEventArgs e)
    {
        base.OnPointerPressed(e);

        // Clicking anywhere in the control (including the +/- buttons)
        // gives the text box focus
        var textBox = this.FindControl<TextBox>("AmountTextBox");
        if (textBox != null && !textBox.IsFocused)
        {
            textBox.Focus(Avalonia.Input.NavigationMethod.Pointer);
        }
    }

    protected override void OnPropertyChanged(Avalonia.AvaloniaPropertyChangedEventArgs change)
    {
        base.OnPropertyChanged(change);

        // The flag decides which side wins: Amount drives the text outside editing, and the text
        // drives Amount during editing.
        if (change.Property == AmountProperty && !_isEditing)
        {
            UpdateDisplayText();
        }
        else if (change.Property == DisplayTextProperty && _isEditing)
        {
            ParseDisplayText();
        }
    }

    private void UpdateDisplayText()
    {
        // Formats with group separators and two decimals, so 1234.5 becomes "1,234.50" under an
        // en-US culture.
        DisplayText = Amount.ToString("N2", System.Globalization.CultureInfo.CurrentCulture);
    }

    private void ParseDisplayText()
    {
        // Removes the culture group separator and "$", trims, then parses with the current
        // culture, so "1,234.50" yields 1234.50 and null text yields 0. If parsing fails, Amount
        // is left unchanged.
        if (decimal.TryParse(DisplayText?.Replace(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator, "").Replace("$", "").Trim() ?? "0", System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.CurrentCulture, out var parsed))
        {
            // Any typed minus sign is dropped, because the sign lives only in IsExpense.
            Amount = Math.Abs(parsed);
        }
    }

    private void AmountTextBox_GotFocus(object? sender, FocusChangedEventArgs e)
    {
        _isEditing = true;
    }

    private void AmountTextBox_LostFocus(object? sender, RoutedEventArgs e)
    {
        // The flag is cleared first, so the parsed Amount change reformats the text through
        // OnPropertyChanged rather than being re-parsed. The explicit UpdateDisplayText call still
        // normalizes the text when Amount did not change, as with unparsable input.
        _isEditing = false;
        ParseDisplayText();
        UpdateDisplayText();
    }

    private void AmountTextBox_KeyDown(object? sender, KeyEventArgs e)
    {
        // Enter commits the typed value
        if (e.Key == Key.Enter)
        {
            _isEditing = false;
            ParseDisplayText();
            UpdateDisplayText();
            e.Handled = true;
            (sender as TextBox)?.Focus(NavigationMethod.Unspecified);
            return;
        }

        // Editing and navigation keys
        if (e.Key == Key.Back || e.Key == Key.Delete ||
            e.Key == Key.Left || e.Key == Key.Right ||
            e.Key == Key.Home || e.Key == Key.End ||
            e.Key == Key.Tab || e.Key == Key.Escape)
        {
            // Returning without setting Handled lets the TextBox process these keys itself.
            return;
        }

        // Only one decimal point
        if (e.Key == Key.OemPeriod || e.Key == Key.Decimal)
        {
            // This looks for a literal "." character, whatever the culture's decimal separator is.
            if (DisplayText?.Contains(".") == true)
                e.Handled = true;
            return;
        }

        // Without the toggle buttons, the minus and plus keys set the sign
        if (!ShowSignToggle && (e.Key == Key.OemMinus || e.Key == Key.Subtract))
        {
            // These keys are intercepted only when the toggle is hidden. Otherwise they fall
            // through to the final catch-all and are swallowed.
            IsExpense = true;
            e.Handled = true;
            return;
        }

        if (!ShowSignToggle && (e.Key == Key.OemPlus || e.Key == Key.Add))
        {
            IsExpense = false;
            e.Handled = true;
            return;
        }

        // Digits
        if (e.Key >= Key.D0 && e.Key <= Key.D9 ||
            e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
        {
            // Digits from both the main row and the number pad pass through to the TextBox.
            return;
        }

        // Every key not matched above, such as letters, is swallowed.
        e.Handled = true;
    }

    private void ExpenseButton_Click(object? sender, RoutedEventArgs e)
    {
        IsExpense = true;
    }

    private void IncomeButton_Click(object? sender, RoutedEventArgs e)
    {
        IsExpense = false;
    }

    public void FocusInput()
    {
        var textBox = this.FindControl<TextBox>("AmountTextBox");
        textBox?.Focus(Avalonia.Input.NavigationMethod.Pointer);
    }

    public void SelectAll()
    {
        var textBox = this.FindControl<TextBox>("AmountTextBox");
        textBox?.SelectAll();
    }

    public void Clear()
    {
        // UpdateDisplayText is called directly because no change event fires when Amount is
        // already 0, and while editing the event would not reformat the text.
        Amount = 0;
        IsExpense = true;
        UpdateDisplayText();
    }
}
