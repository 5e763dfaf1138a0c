using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace RenlaRa.Desktop.Views.Vendors;

/// <summary>
/// Code-behind only loads the XAML; all state and commands come from VendorEditorViewModel.
/// </summary>
public class VendorEditorDialog : UserControl
{
    public VendorEditorDialog()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Passing false skips loading the markup, leaving the control empty.
    /// </summary>
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
