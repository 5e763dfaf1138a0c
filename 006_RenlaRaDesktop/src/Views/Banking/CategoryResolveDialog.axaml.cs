/*
 * Avalonia dialog window that closes itself when its CategoryResolveDialogViewModel raises
 * CloseRequested, tracking whichever view model is the current DataContext and unsubscribing on
 * closing.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using RenlaRa.Desktop.ViewModels.Banking;

namespace RenlaRa.Desktop.Views.Banking;

public partial class CategoryResolveDialog : Window
{
    private CategoryResolveDialogViewModel? _viewModel;

    public CategoryResolveDialog()
    {
        InitializeComponent();
    }

    protected override void OnDataContextChanged(System.EventArgs e)
    {
        base.OnDataContextChanged(e);
        // Detach from the previous view model first, so a replaced DataContext can no longer close
        // this window and repeated assignment never adds the handler twice.
        if (_viewModel != null)
        {
            _viewModel.CloseRequested -= OnCloseRequested;
        }
        if (DataContext is CategoryResolveDialogViewModel vm)
        {
            _viewModel = vm;
            vm.CloseRequested += OnCloseRequested;
        }
        else
        {
            _viewModel = null;
        }
    }

    private void OnCloseRequested(object? sender, System.EventArgs e)
    {
        Close();
    }

    protected override void OnClosing(WindowClosingEventArgs e)
    {
        // Removing the handler drops the view model's delegate reference back to this window.
        if (_viewModel != null)
        {
            _viewModel.CloseRequested -= OnCloseRequested;
        }
        base.OnClosing(e);
    }
}
