/*
 * Avalonia window that binds a phone-capture view model, closes itself when the view model asks,
 * returning its success flag as the dialog result, and starts the view model's session once shown.
 */
using Avalonia.Controls;
using Avalonia.Threading;
using RenlaRa.Desktop.ViewModels.Attachments;

namespace RenlaRa.Desktop.Dialogs;

public partial class PhoneCaptureDialog : Window
{
    public PhoneCaptureDialog()
    {
        InitializeComponent();
    }

    public PhoneCaptureDialog(PhoneCaptureDialogViewModel viewModel) : this()
    {
        DataContext = viewModel;

        // The value passed to Close becomes the result a ShowDialog caller awaits.
        viewModel.RequestClose = () => Close(viewModel.IsSuccess);
    }

    protected override async void OnOpened(System.EventArgs e)
    {
        base.OnOpened(e);

        // Start the session when dialog is opened
        if (DataContext is PhoneCaptureDialogViewModel vm)
        {
            // Runs only when a PhoneCaptureDialogViewModel was supplied, since the parameterless
            // constructor leaves DataContext unset.
            await vm.StartSessionAsync();
        }
    }
}
