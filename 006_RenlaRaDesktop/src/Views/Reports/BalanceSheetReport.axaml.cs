/*
 * Code-behind for a balance sheet report view: it starts the view model's initialization when one
 * is assigned, and sends grid sort requests to the view model instead of letting the grid sort
 * itself.
 */
using System;
using Avalonia.Controls;
using RenlaRa.Desktop.ViewModels.Reports;

namespace RenlaRa.Desktop.Views.Reports;

public partial class BalanceSheetReport : UserControl
{
    public BalanceSheetReport()
    {
        InitializeComponent();
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        if (DataContext is BalanceSheetReportViewModel vm)
        {
            // Runs again each time a balance sheet view model becomes the data context.
            vm.InitializeAsync();
        }
    }

    private void OnDataGridSorting(object? sender, DataGridColumnEventArgs e)
    {
        if (DataContext is ReportViewModelBase vm)
        {
            vm.HandleColumnSort(e.Column.SortMemberPath);
        }

        // Marking the event handled stops the DataGrid's built-in sort, so row order comes only
        // from the view model.
        e.Handled = true;
    }
}
