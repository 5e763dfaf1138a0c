/*
 * Code-behind for an Avalonia user control; its constructor only loads the control's
 * markup-defined layout.
 */
using Avalonia.Controls;
using RenlaRa.Desktop.ViewModels.Marketplace;

namespace RenlaRa.Desktop.Views.Marketplace;

public partial class MarketplaceHealthCheckView : UserControl
{
    public MarketplaceHealthCheckView()
    {
        InitializeComponent();
    }
}
