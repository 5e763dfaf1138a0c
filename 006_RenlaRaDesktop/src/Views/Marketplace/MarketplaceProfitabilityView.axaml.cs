/*
 * Code-behind for a profitability grid that passes column-sort clicks to its view model, keyed by
 * the column's sort member path.
 */
using Avalonia.Controls;
using RenlaRa.Desktop.ViewModels.Marketplace;

namespace RenlaRa.Desktop.Views.Marketplace;

public partial class MarketplaceProfitabilityView : UserControl
{
    public MarketplaceProfitabilityView()
    {
        InitializeComponent();
    }

    private void OnDataGridSorting(object? sender, DataGridColumnEventArgs e)
    {
        if (DataContext is MarketplaceProfitabilityViewModel viewModel)
            viewModel.HandleColumnSort(e.Column.SortMemberPath);

        // Marking the event handled suppresses the grid's own sorting, even when no matching view
        // model is attached.
        e.Handled = true;
    }
}
