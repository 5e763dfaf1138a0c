/*
 * Shows a modal window that asks the user for one line of text. ShowAsync builds the dialog, waits
 * for it to close, then returns InputText only if the confirm handler ran. The window binds to
 * itself, so its plain properties act as the view model.
 */
using Avalonia.Controls;
using Avalonia.Input;

namespace RenlaRa.Desktop.Dialogs;

public partial class TextInputDialog : Window
{
    /// <summary>
    /// Starts false and is set true only by the confirm click, so closing the window any other way
    /// counts as a cancel.
    /// </summary>
    public bool Confirmed { get; private set; }
    public string DialogTitle { get; set; } = "Input";
    public string DialogMessage { get; set; } = "";
    public string ConfirmText { get; set; } = "OK";
    public string Placeholder { get; set; } = "";
    public string InputText { get; set; } = "";

    public TextInputDialog()
    {
        InitializeComponent();
        DataContext = this;
    }

    public TextInputDialog(string title, string message, string placeholder = "", string confirmText = "OK")
    {
        DialogTitle = title;
        // Title sets the window's own caption, separately from the DialogTitle property.
        Title = title;
        DialogMessage = message;
        Placeholder = placeholder;
        ConfirmText = confirmText;
        // The properties raise no change notification, so they are assigned before the data context.
        InitializeComponent();
        DataContext = this;
    }

    protected override void OnOpened(EventArgs e)
    {
        base.OnOpened(e);
        // Focus is moved once the window is open, so the user can type without clicking first.
        InputTextBox.Focus();
    }

    private void OnConfirmClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        Confirmed = true;
        Close();
    }

    private void OnCancelClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        Confirmed = false;
        Close();
    }

    public static async Task<string?> ShowAsync(Window owner, string title, string message, string placeholder = "", string confirmText = "OK")
    {
        var dialog = new TextInputDialog(title, message, placeholder, confirmText);
        await dialog.ShowDialog(owner);
        // Null means cancelled, while an empty string means confirmed with nothing typed.
        return dialog.Confirmed ? dialog.InputText : null;
    }
}
