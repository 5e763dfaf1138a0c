/*
 * Avalonia user control whose constructor only loads its markup-defined layout.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Marketplace;

public partial class MarketplaceShellView : UserControl
{
    public MarketplaceShellView()
    {
        // Builds the control tree from the paired .axaml markup file.
        InitializeComponent();
    }
}
