using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Interactivity;
using System.Threading.Tasks;

namespace RenlaRa.Desktop.Dialogs;

/// <summary>
/// Reusable confirmation dialog that returns Yes/No result.
/// </summary>
public partial class ConfirmationDialog : Window
{
    /// <summary>
    /// Stays false unless the confirm button closed the window, so closing via the title bar counts
    /// as No.
    /// </summary>
    public bool Result { get; private set; }
    public string DialogTitle { get; set; } = "Confirm";
    public string DialogMessage { get; set; } = "";
    public string ConfirmText { get; set; } = "OK";

    public ConfirmationDialog()
    {
        InitializeComponent();
        // Bindings resolve against the window itself and read DialogTitle, DialogMessage and
        // ConfirmText once, when the data context is set; they raise no change notification.
        DataContext = this;
    }

    public ConfirmationDialog(string title, string message, string confirmText = "OK")
    {
        DialogTitle = title;
        // The window title gets the same text shown in the content heading.
        Title = title;
        DialogMessage = message;
        ConfirmText = confirmText;
        // The texts are assigned before the data context, so the bindings read the caller's.
        InitializeComponent();
        DataContext = this;
    }

    private void OnConfirmClick(object? sender, RoutedEventArgs e)
    {
        Result = true;
        Close();
    }

    private void OnCancelClick(object? sender, RoutedEventArgs e)
    {
        Result = false;
        Close();
    }

    public static async Task<bool> ShowAsync(Window? owner, string title, string message, string confirmText = "OK")
    {
        var dialog = new ConfirmationDialog(title, message, confirmText);
        // Owner must be non-null at runtime; the dialog is modal and centered on it.
        await dialog.ShowDialog(owner!);
        return dialog.Result;
    }
}
