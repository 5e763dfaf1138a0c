using Avalonia.Controls;
using Avalonia.Interactivity;
using RenlaRa.Desktop.ViewModels.License;

namespace RenlaRa.Desktop.Views.License;

/// <summary>
/// Modal dialog for license key activation, starting a free trial, or continuing with the free tier.
/// </summary>
public partial class LicenseActivationDialog : Window
{
    public LicenseActivationDialog()
    {
        InitializeComponent();
    }

    protected override void OnOpened(System.EventArgs e)
    {
        base.OnOpened(e);
        // DataContext must be set before the window opens; if it is set later or is another type,
        // the view model gets no way to close the dialog.
        if (DataContext is LicenseActivationViewModel viewModel)
        {
            viewModel.CloseAction = () => Close();
        }
    }
}
