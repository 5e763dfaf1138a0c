namespace RenlaRa.Desktop.Views.Marketplace;

public partial class MarketplaceProfitabilityView
{
    // The view has no markup file: its content is the tree BuildLayout makes.
    private void InitializeComponent() => BuildLayout();
}
