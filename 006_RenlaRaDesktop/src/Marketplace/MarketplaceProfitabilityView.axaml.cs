/*
 * Builds the view, then takes its view model from the global Ioc container, which must be
 * configured first or construction throws.
 */
using Avalonia.Controls;
using CommunityToolkit.Mvvm.DependencyInjection;
using RenlaRa.Desktop.ViewModels.Marketplace;

namespace RenlaRa.Desktop.Marketplace;

public partial class MarketplaceProfitabilityView : UserControl
{
    public MarketplaceProfitabilityView()
    {
        InitializeComponent();
        DataContext = Ioc.Default.GetRequiredService<MarketplaceProfitabilityViewModel>();
    }
}
