/*
 * Avalonia user control whose constructor only builds its markup-defined layout.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Marketplace
{
    public partial class MarketplaceHealthCheckView : UserControl
    {
        public MarketplaceHealthCheckView()
        {
            // Builds the controls declared in the paired axaml markup.
            InitializeComponent();
        }
    }
}
