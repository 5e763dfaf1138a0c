using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using RenlaRa.Desktop.ViewModels.Attachments;

namespace RenlaRa.Desktop.Views.Attachments;

public partial class AttachmentManagerView : Avalonia.Controls.UserControl
{
    public AttachmentManagerView()
    {
        InitializeComponent();
    }

    protected override async void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);
    }

    private void OnAttachmentDoubleTapped(object? sender, TappedEventArgs e)
    {
        // Only a double-tap on a Border whose Tag holds an attachment item opens it, and only
        // while the DataContext is the manager view model; anything else is ignored.
        if (sender is Avalonia.Controls.Border border && 
            border.Tag is AttachmentManagerItemViewModel item &&
            DataContext is AttachmentManagerViewModel viewModel)
        {
            viewModel.ViewAttachmentCommand.Execute(item);
        }
    }

    private void OnOverlayPressed(object? sender, PointerPressedEventArgs e)
    {
        // Nothing happens unless a viewer view model exists.
        if (DataContext is AttachmentManagerViewModel vm && vm.ViewerViewModel != null)
        {
            // The viewer closes only when the press lands on the overlay itself, not on content
            // inside it.
            if (e.Source == sender)
            {
                vm.IsViewerOpen = false;
            }
        }
    }
}
