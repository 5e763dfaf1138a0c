using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace RenlaRa.Desktop.Views.BankSync;

public partial class BrokenLinksWarningDialog : Window
{
    /// <summary>
    /// Content and bindings come from the XAML; DataContext must be a
    /// BrokenLinksWarningDialogViewModel.
    /// </summary>
    public BrokenLinksWarningDialog()
    {
        // Builds the controls declared in the XAML, so it must run first.
        InitializeComponent();
    }
}
