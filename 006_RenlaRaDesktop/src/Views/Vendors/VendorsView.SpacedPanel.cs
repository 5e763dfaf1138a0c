/*
 * Gives VendorsView a static helper that builds StackPanels with a fixed gap between their
 * children.
 */
using Avalonia.Controls;
using Avalonia.Input;
using RenlaRa.Desktop.ViewModels.Vendors;
using RenlaRa.Desktop.ViewModels.Customers;

namespace RenlaRa.Desktop.Views.Vendors;

public partial class VendorsView : UserControl
{
    // The constructor is the one in VendorsView.axaml.cs.

    private static StackPanel CreateSpacedPanel()
    {
        // Each call returns a new panel, so no instance is shared between callers.
        return new StackPanel
        {
            Spacing = 8
        };
    }
}
