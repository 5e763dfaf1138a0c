using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace RenlaRa.Desktop.Views.Vendors;

/// <summary>
/// Code-behind only loads the XAML; all state and commands come from VendorEditorViewModel.
/// </summary>
public partial class VendorEditorDialog : UserControl
{
    public VendorEditorDialog()
    {
        InitializeComponent();
    }

    // InitializeComponent(bool loadXaml = true) is generated from VendorEditorDialog.axaml.
}
