/*
 * Edits a money amount in place: the bound decimal Amount holds the signed value, while
 * DisplayText shows only its magnitude, formatted with two decimals in the current culture. A
 * focus flag decides which way changes flow. While the text box has focus, typed text is parsed
 * back into Amount. Otherwise, changes to Amount rewrite the text. Enter, losing focus or
 * CommitValue finish an edit by parsing, reformatting and, except for CommitValue, raising
 * EditComplete.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;

namespace RenlaRa.Desktop.Controls;

public partial class InlineMoneyEditor : UserControl
{
    /// <summary>
    /// Signed value of the editor, bound two-way. Its sign lives only here, because the displayed
    /// text drops it.
    /// </summary>
    public static readonly StyledProperty<decimal> AmountProperty =
        AvaloniaProperty.Register<InlineMoneyEditor, decimal>(nameof(Amount), 0m, defaultBindingMode: Avalonia.Data.BindingMode.TwoWay);

    public static readonly StyledProperty<string> DisplayTextProperty =
        AvaloniaProperty.Register<InlineMoneyEditor, string>(
            nameof(DisplayText), "0.00", defaultBindingMode: Avalonia.Data.BindingMode.TwoWay);

    /// <summary>
    /// True while the text box has focus. It stops reformatting from overwriting text the user is
    /// still typing.
    /// </summary>
    private bool _isEditing;

    public decimal Amount
    {
        get => GetValue(AmountProperty);
        set => SetValue(AmountProperty, value);
    }

    public string DisplayText
    {
        get => GetValue(DisplayTextProperty);
        set => SetValue(DisplayTextProperty, value);
    }

    public event EventHandler? EditComplete;

    public InlineMoneyEditor()
    {
        InitializeComponent();
        UpdateDisplayText();
    }

    /// <summary>
    /// Two posts at different dispatcher priorities. The second retries focus only if the first did
    /// not take, and each checks visibility first.
    /// </summary>
    private void OnAttachedToVisualTree(object? sender, VisualTreeAttachmentEventArgs e)
    {
        // Focus the TextBox when the control is attached to the visual tree
        var textBox = this.FindControl<TextBox>("AmountTextBox");
        if (textBox is not null)
        {
            Dispatcher.UIThread.Post(() =>
            {
                if (textBox.IsVisible)
                {
                    textBox.Focus(NavigationMethod.Tab);
                }
            }, DispatcherPriority.Render);

            Dispatcher.UIThread.Post(() =>
            {
                if (!textBox.IsFocused && textBox.IsVisible)
                {
                    textBox.Focus(NavigationMethod.Tab);
                }
            }, DispatcherPriority.Input);
        }
    }

    /// <summary>
    /// Keeps the two properties in step without looping. While editing, a parsed Amount does not
    /// rewrite DisplayText, and outside editing, DisplayText changes are not parsed.
    /// </summary>
    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
        base.OnPropertyChanged(change);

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
        // Absolute value, so a negative amount of -1234.5 shows as "1,234.50" in an en-US culture.
        DisplayText = Math.Abs(Amount).ToString("N2", System.Globalization.CultureInfo.CurrentCulture);
    }

    private void ParseDisplayText()
    {
        // A null DisplayText falls back to "0". Group separators and dollar signs are removed
        // before parsing.
        var textboxText = DisplayText?.Replace(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator, "").Replace("$", "").Trim() ?? "0";

        // A leading minus or an opening parenthesis marks the text as negative. Both are then
        // trimmed so that TryParse sees only the number.
        var isNegative = textboxText.StartsWith("-") || textboxText.StartsWith("(");
        textboxText = textboxText.TrimStart('-', '(').TrimEnd(')');

        // Text that fails to parse leaves Amount unchanged, and the next UpdateDisplayText
        // restores the old value.
        if (decimal.TryParse(textboxText, System.Globalization.NumberStyles.Number,
            System.Globalization.CultureInfo.CurrentCulture, out var parsed))
        {
            var displayText = DisplayText ?? string.Empty;
            var containsNegativeSign = displayText.Contains('-') || displayText.Contains('(');

            // With no sign typed, the existing sign is kept. For example, if Amount is -12.5 and
            // the text reads "30", Amount becomes -30.
            if (!containsNegativeSign)
            {
                Amount = Amount < 0 ? -Math.Abs(parsed) : Math.Abs(parsed);
            }
            else
            {
                Amount = isNegative ? -Math.Abs(parsed) : Math.Abs(parsed);
            }
        }
    }

    private void AmountTextBox_GotFocus(object? sender, FocusChangedEventArgs e)
    {
        _isEditing = true;
    }

    private void AmountTextBox_LostFocus(object? sender, RoutedEventArgs e)
    {
        _isEditing = false;
        // Parsing runs after the flag is cleared, so a changed Amount also reformats through
        // OnPropertyChanged. The explicit UpdateDisplayText covers an Amount that stays the same,
        // such as "1234" becoming "1,234.00".
        ParseDisplayText();
        UpdateDisplayText();
        EditComplete?.Invoke(this, EventArgs.Empty);
    }

    private void AmountTextBox_KeyDown(object? sender, KeyEventArgs e)
    {
        // Enter commits exactly as losing focus does, and is marked handled.
        if (e.Key == Key.Enter)
        {
            _isEditing = false;
            ParseDisplayText();
            UpdateDisplayText();
            EditComplete?.Invoke(this, EventArgs.Empty);
            e.Handled = true;
            return;
        }

        // Allow normal navigation keys, Tab and Escape
        if (e.Key == Key.Tab || e.Key == Key.Back || e.Key == Key.Delete ||
            e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Home || e.Key == Key.End ||
            e.Key == Key.Escape)
        {
            return;
        }

        // Allow decimal point
        if (e.Key == Key.OemPeriod || e.Key == Key.Decimal)
        {
            // Only allow one decimal point
            if (DisplayText?.Contains('.') ?? false)
            {
                e.Handled = true;
            }
            return;
        }

        // Allow negative sign
        if (e.Key == Key.OemMinus || e.Key == Key.Subtract)
        {
            // Toggle negative sign
            Amount = -Amount;
            UpdateDisplayText();
            e.Handled = true;
            return;
        }

        // Allow positive sign
        if (e.Key == Key.OemPlus || e.Key == Key.Add)
        {
            Amount = Math.Abs(Amount);
            UpdateDisplayText();
            e.Handled = true;
            return;
        }

        // Allow digits
        if ((e.Key >= Key.D0 && e.Key <= Key.D9) ||
            (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9))
        {
            return;
        }

        // Block all other keys
        e.Handled = true;
    }

    public void FocusInput()
    {
        var textBox = this.FindControl<TextBox>("AmountTextBox");
        textBox?.Focus(NavigationMethod.Tab);
    }

    public void SelectAll()
    {
        var textBox = this.FindControl<TextBox>("AmountTextBox");
        textBox?.SelectAll();
    }

    /// <summary>
    /// Forces the editor to commit its current display text to the Amount property
    /// and refresh the display.
    /// </summary>
    public void CommitValue()
    {
        _isEditing = false;
        ParseDisplayText();
        UpdateDisplayText();
    }
}
