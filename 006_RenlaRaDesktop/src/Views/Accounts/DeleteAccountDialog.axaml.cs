/*
 * Avalonia user control whose constructor loads its companion XAML markup and nothing else.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace RenlaRa.Desktop.Views.Accounts;

public partial class DeleteAccountDialog : UserControl
{
    public DeleteAccountDialog()
    {
        // Runs first so controls defined in the markup exist before any later use.
        InitializeComponent();
    }

    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
