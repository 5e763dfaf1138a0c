/*
 * A compact date editor: a text box shows SelectedDate rendered with DateFormat, plus and minus
 * keys step the date by a day, and a button toggles a calendar popup. SelectedDate and DisplayText
 * are kept in sync in one direction at a time, chosen by the _isEditing flag. While the text box
 * has focus, text changes are parsed into the date. Otherwise, date changes are rendered back into
 * text. Focus loss, Enter and CommitValue all end editing the same way: clear the flag, parse,
 * then re-render.
 */
using System;
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using FluentIcons.Common;

namespace RenlaRa.Desktop.Controls;

public partial class InlineDateEditor : UserControl
{
    /// <summary>
    /// The Today default is captured once, when the type is initialized, not per instance.
    /// </summary>
    public static readonly StyledProperty<DateTime> SelectedDateProperty =
        AvaloniaProperty.Register<InlineDateEditor, DateTime>(nameof(SelectedDate), DateTime.Today, defaultBindingMode: BindingMode.TwoWay);

    public static readonly StyledProperty<string> DisplayTextProperty =
        AvaloniaProperty.Register<InlineDateEditor, string>(nameof(DisplayText), DateTime.Today.ToString("MM/dd/yy"), defaultBindingMode: BindingMode.TwoWay);

    public static readonly StyledProperty<string> DateFormatProperty =
        AvaloniaProperty.Register<InlineDateEditor, string>(nameof(DateFormat), "MM/dd/yy", defaultBindingMode: BindingMode.OneWay);

    /// <summary>
    /// True from the text box gaining focus until a commit; OnPropertyChanged reads it to decide
    /// which property drives the other.
    /// </summary>
    private bool _isEditing;

    public InlineDateEditor()
    {
        InitializeComponent();
        // Renders the initial date so the text matches SelectedDate and DateFormat before any
        // binding changes them.
        UpdateDisplayText();
        Loaded += OnLoaded;
    }

    private void OnLoaded(object? sender, RoutedEventArgs e)
    {
        var textBox = this.FindControl<TextBox>("DateTextBox");
        if (textBox != null)
        {
            textBox.Focus();
            textBox.SelectAll();
        }
    }

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
        base.OnPropertyChanged(change);

        // The flag stops a loop: parsing sets SelectedDate, but while editing that change does not
        // re-render and overwrite the text being typed.
        if (change.Property == SelectedDateProperty && !_isEditing)
        {
            UpdateDisplayText();
        }
        else if (change.Property == DisplayTextProperty && _isEditing)
        {
            ParseDisplayText();
        }
    }

    public DateTime SelectedDate
    {
        get => GetValue(SelectedDateProperty);
        set => SetValue(SelectedDateProperty, value);
    }

    public string DisplayText
    {
        get => GetValue(DisplayTextProperty);
        set => SetValue(DisplayTextProperty, value);
    }

    public string DateFormat
    {
        get => GetValue(DateFormatProperty);
        set => SetValue(DateFormatProperty, value);
    }

    private void UpdateDisplayText()
    {
        DisplayText = SelectedDate.ToString(DateFormat, CultureInfo.CurrentCulture);
    }

    private void ParseDisplayText()
    {
        // The exact format is tried first, then a general culture parse. If both fail,
        // SelectedDate is left as it was, so a later re-render reverts invalid text.
        if (DateTime.TryParseExact(DisplayText, DateFormat, CultureInfo.CurrentCulture, DateTimeStyles.None, out var parsedDate) ||
            DateTime.TryParse(DisplayText, CultureInfo.CurrentCulture, DateTimeStyles.None, out parsedDate))
        {
            SelectedDate = parsedDate;
        }
    }

    private void DateTextBox_GotFocus(object? sender, FocusChangedEventArgs e)
    {
        _isEditing = true;
        if (sender is TextBox textBox)
        {
            textBox.SelectAll();
        }
    }

    private void DateTextBox_LostFocus(object? sender, RoutedEventArgs e)
    {
        // The flag is cleared first so the date set by parsing re-renders. The explicit re-render
        // also covers text that failed to parse or left the date unchanged, where no property
        // change fires.
        _isEditing = false;
        ParseDisplayText();
        UpdateDisplayText();
    }

    /// <summary>
    /// Returns true when the key was consumed, so the text box handler stops. The explicit
    /// re-render is needed because, while editing, a date change alone does not update the text.
    /// </summary>
    private bool HandleDateKeys(KeyEventArgs e)
    {
        // Handle plus and minus keys to adjust date
        if (e.Key == Key.Add || e.Key == Key.OemPlus)
        {
            SelectedDate = SelectedDate.AddDays(1);
            UpdateDisplayText();
            e.Handled = true;
            return true;
        }
        if (e.Key == Key.Subtract || e.Key == Key.OemMinus)
        {
            SelectedDate = SelectedDate.AddDays(-1);
            UpdateDisplayText();
            e.Handled = true;
            return true;
        }
        return false;
    }

    private void Root_KeyDown(object? sender, KeyEventArgs e)
    {
        HandleDateKeys(e);
    }

    private void DateTextBox_KeyDown(object? sender, KeyEventArgs e)
    {
        if (HandleDateKeys(e))
        {
            return;
        }
        // Handle Enter to confirm
        if (e.Key == Key.Enter)
        {
            _isEditing = false;
            ParseDisplayText();
            UpdateDisplayText();
            e.Handled = true;
        }
        // Handle Escape to cancel editing
        else if (e.Key == Key.Escape)
        {
            // Typed text that already parsed has updated SelectedDate, so this only restores text
            // from that date. _isEditing stays set.
            UpdateDisplayText();
            e.Handled = true;
        }
        // Allow standard text editing keys
        else if (e.Key == Key.Left || e.Key == Key.Right ||
                 e.Key == Key.Delete || e.Key == Key.Back || e.Key == Key.Home || e.Key == Key.End ||
                 e.Key == Key.Tab)
        {
            return; // Allow default behavior
        }
        // Allow number keys and slashes for typing
        else if ((e.Key >= Key.D0 && e.Key <= Key.D9) ||
                 (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) ||
                 e.Key == Key.OemPeriod || e.Key == Key.OemQuestion)
        {
            return; // Allow typing numbers and separators
        }
        else
        {
            e.Handled = true;
        }
    }

    private void CalendarButton_Click(object? sender, RoutedEventArgs e)
    {
        var popup = this.FindControl<Popup>("CalendarPopup");
        var calendar = this.FindControl<Avalonia.Controls.Calendar>("DateCalendar");
        if (popup != null && calendar != null)
        {
            // The calendar is seeded with the current date before toggling, so a second click
            // closes it.
            calendar.SelectedDate = SelectedDate;
            popup.IsOpen = !popup.IsOpen;
        }
    }

    public void FocusInput()
    {
        var textBox = this.FindControl<TextBox>("DateTextBox");
        textBox?.Focus();
    }

    public void SelectAll()
    {
        var textBox = this.FindControl<TextBox>("DateTextBox");
        textBox?.SelectAll();
    }

    /// <summary>
    /// Commits the same way as focus loss, for callers that end editing without moving focus.
    /// </summary>
    public void CommitValue()
    {
        _isEditing = false;
        ParseDisplayText();
        UpdateDisplayText();
    }
}
