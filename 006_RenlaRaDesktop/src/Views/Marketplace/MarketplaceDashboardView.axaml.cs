/*
 * Avalonia user control whose constructor just loads its paired markup via InitializeComponent.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Marketplace;

public partial class MarketplaceDashboardView : UserControl
{
    public MarketplaceDashboardView() => InitializeComponent();
}
