/*
 * Avalonia user control whose constructor loads its layout from the paired markup.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Marketplace;

public partial class MarketplaceFeeTrendsView : UserControl
{
    public MarketplaceFeeTrendsView()
    {
        // Named controls from the markup exist only after this call.
        InitializeComponent();
    }
}
