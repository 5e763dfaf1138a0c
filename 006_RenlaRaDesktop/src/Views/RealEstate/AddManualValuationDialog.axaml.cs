/*
 * Avalonia dialog window that closes itself when its view model's IsSaved property changes to
 * true, or when the cancel handler runs.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace RenlaRa.Desktop.Views.RealEstate;

public partial class AddManualValuationDialog : Window
{
    public AddManualValuationDialog()
    {
        InitializeComponent();
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);

        if (DataContext is ViewModels.RealEstate.AddManualValuationDialogViewModel vm)
        {
            // Only a change notification for IsSaved while it is true closes the window; every
            // other property change is ignored.
            vm.PropertyChanged += (_, args) =>
            {
                if (args.PropertyName == nameof(vm.IsSaved) && vm.IsSaved)
                {
                    Close();
                }
            };
        }
    }

    /// <summary>
    /// Closes the window without touching the view model, so IsSaved stays as it was.
    /// </summary>
    private void OnCancelClick(object? sender, RoutedEventArgs e)
    {
        Close();
    }
}
