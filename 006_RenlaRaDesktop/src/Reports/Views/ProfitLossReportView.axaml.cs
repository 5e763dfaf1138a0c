using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using RenlaRa.Desktop.ViewModels.Reports;

namespace RenlaRa.Desktop.Reports.Views;

public partial class ProfitLossReportView : UserControl
{
    public ProfitLossReportView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Handles single-click activation on a P&L report line item.
    /// </summary>
    private void OnLineItemClicked(object? sender, TappedEventArgs e)
    {
        if (DataContext is not ProfitLossReportViewModel vm || sender is not Control control)
            return;

        // The tapped control's DataContext is the row's line item, which differs from the view's
        // DataContext, the report view model.
        if (control.DataContext is not PLLineItemViewModel lineItem)
            return;

        // Setting the selection is enough to open the drill-down, because OnSelectedLineChanged
        // opens the panel and starts the transaction search.
        vm.SelectedLine = lineItem;
    }

    /// <summary>
    /// Handles close button and Escape key to dismiss the drill-down panel.
    /// </summary>
    private void OnCloseLineDetail(object? sender, RoutedEventArgs e)
    {
        if (DataContext is ProfitLossReportViewModel vm)
            vm.CloseLineDetailCommand.Execute(null);
    }

    private void OnLineDetailKeyDown(object? sender, KeyEventArgs e)
    {
        // Only Escape is handled; any other key is left unhandled so it keeps bubbling.
        if (e.Key == Key.Escape && DataContext is ProfitLossReportViewModel vm)
        {
            vm.CloseLineDetailCommand.Execute(null);
            // Marking the key as handled keeps Escape from reaching the parent controls after the
            // panel has closed.
            e.Handled = true;
        }
    }
}
