/*
 * Code-behind that builds a user control from its markup.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Marketplace;

public partial class MarketplaceTaxCenterView : UserControl
{
    public MarketplaceTaxCenterView()
    {
        // Loads the markup's controls; named controls stay unset until this runs.
        InitializeComponent();
    }
}
