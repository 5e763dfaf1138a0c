/*
 * Code-behind for an Avalonia user control that builds its layout from markup when constructed.
 */
using Avalonia.Controls;
using RenlaRa.Desktop.Views.Reports.Components;

namespace RenlaRa.Desktop.Views.Reports;

public partial class MarketplaceProductProfitReport : UserControl
{
    public MarketplaceProductProfitReport()
    {
        // Builds the controls declared in markup; without it the control shows nothing.
        InitializeComponent();
    }

        public void OnDataGridSorting(object? sender, Avalonia.Controls.DataGridColumnEventArgs e)
    {
    }

}
