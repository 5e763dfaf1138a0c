using Avalonia;
using Avalonia.Controls;

namespace RenlaRa.Desktop.Behaviors;

/// <summary>
/// Attached behavior for phone inputs (customer and vendor editors): while enabled, the digits typed
/// into the TextBox are laid out as a US number, "(555) 123-4567", once all ten are in. Other text
/// (a number still being typed, an international number) is left as typed.
/// </summary>
public static class PhoneNumberBehavior
{
    public static readonly AttachedProperty<bool> IsEnabledProperty =
        AvaloniaProperty.RegisterAttached<TextBox, bool>("IsEnabled", typeof(PhoneNumberBehavior));

    static PhoneNumberBehavior()
    {
        IsEnabledProperty.Changed.AddClassHandler<TextBox>(OnIsEnabledChanged);
    }

    public static bool GetIsEnabled(TextBox element) => element.GetValue(IsEnabledProperty);

    public static void SetIsEnabled(TextBox element, bool value) => element.SetValue(IsEnabledProperty, value);

    private static void OnIsEnabledChanged(TextBox textBox, AvaloniaPropertyChangedEventArgs e)
    {
        textBox.TextChanged -= OnTextChanged;
        if (e.NewValue is true)
        {
            textBox.TextChanged += OnTextChanged;
        }
    }

    private static void OnTextChanged(object? sender, TextChangedEventArgs e)
    {
        if (sender is not TextBox textBox || string.IsNullOrEmpty(textBox.Text))
        {
            return;
        }

        var formatted = Format(textBox.Text);
        if (formatted != textBox.Text)
        {
            textBox.Text = formatted;
            textBox.CaretIndex = formatted.Length;
        }
    }

    /// <summary>
    /// Lays out a ten-digit number as "(AAA) PPP-NNNN"; text with fewer or more digits (still being
    /// typed, or international) is returned unchanged.
    /// </summary>
    public static string Format(string text)
    {
        var digits = new string(text.Where(char.IsDigit).ToArray());
        return digits.Length == 10 ? $"({digits[..3]}) {digits[3..6]}-{digits[6..]}" : text;
    }
}
