using Avalonia.Controls;
using Avalonia.Input;
using RenlaRa.Desktop.ViewModels.Vendors;
using RenlaRa.Application.Features.Vendors.Models;
using RenlaRa.Desktop.ViewModels.Customers;
using RenlaRa.Desktop.Views.Shared;

namespace RenlaRa.Desktop.Views.Vendors;

public partial class VendorsView : UserControl
{
    public VendorsView()
    {
        // Loads the AXAML layout.
        InitializeComponent();
    }

    /// <summary>
    /// Builds a vertical stack whose children sit 8 units apart, so stacked items are spaced evenly
    /// without per-item margins.
    /// </summary>
    private static StackPanel CreateSpacedPanel()
    {
        return new StackPanel
        {
            Spacing = 8
        };
    }
}
