/*
 * Defines a partial Avalonia user control whose constructor does nothing but build its visual tree
 * from its markup.
 */
using Avalonia.Controls;
using Avalonia.Styling;
using Avalonia.Threading;
using Microsoft.Extensions.DependencyInjection;
using RenlaRa.Application.Interfaces;
using RenlaRa.Application.Marketplace.Products.Queries;
using RenlaRa.Application.Marketplace.Reports.Queries;
using RenlaRa.Desktop.ViewModels.Marketplace.Reports;

namespace RenlaRa.Desktop.Views.Reports;

public partial class MarketplaceProductProfitReport : UserControl
{
    public MarketplaceProductProfitReport()
    {
        // Must stay first in the constructor, because named child controls do not exist until the
        // markup is loaded.
        InitializeComponent();
    }
}
