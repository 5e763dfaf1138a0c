/*
 * Avalonia user control whose constructor only loads its markup-defined content.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Setup;

public partial class MarketplaceSetupStepView : UserControl
{
    public MarketplaceSetupStepView()
    {
        InitializeComponent();
    }
}
