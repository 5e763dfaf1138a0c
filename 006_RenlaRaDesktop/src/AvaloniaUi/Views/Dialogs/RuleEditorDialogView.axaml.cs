using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;
using RenlaRa.Desktop.ViewModels.Banking;

namespace RenlaRa.Desktop.AvaloniaUi.Views.Dialogs;

public partial class RuleEditorDialogView : UserControl
{
    /// <summary>
    /// Category search box opens its dropdown as soon as it gains focus, so the full list shows
    /// before anything is typed.
    /// </summary>
    public RuleEditorDialogView()
    {
        InitializeComponent();
        
        // Attach event handler for opening the dropdown when the search box gets focus
        TxtEditorCategorySearchBox.GotFocus += TxtEditorCategorySearchBox_GotFocus;
    }

    /// <summary>
    /// Opening the dropdown straight from the focus handler can be undone while focus is still
    /// settling, so the open is queued at background priority to run after focus handling is
    /// finished.
    /// </summary>
    private void TxtEditorCategorySearchBox_GotFocus(object? sender, Avalonia.Input.GotFocusEventArgs e)
    {
        // Fire the open routine after focus is fully settled
        Dispatcher.UIThread.Post(() => 
        {
            TxtEditorCategorySearchBox.IsDropDownOpen = true;
        }, DispatcherPriority.Background);
    }
}
