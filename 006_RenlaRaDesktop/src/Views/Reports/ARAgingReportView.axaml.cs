/*
 * Shows the AR aging report grid and passes column sorting to the bound report view model instead
 * of sorting in the grid.
 */
using Avalonia.Controls;
using RenlaRa.Desktop.ViewModels.Reports;

namespace RenlaRa.Desktop.Views.Reports;

public partial class ARAgingReportView : UserControl
{
    public ARAgingReportView()
    {
        InitializeComponent();
    }

    private void OnDataGridSorting(object? sender, DataGridColumnEventArgs e)
    {
        if (DataContext is ReportViewModelBase vm)
            vm.HandleColumnSort(e.Column.SortMemberPath);
        // Marking the event handled stops the grid's own sort, even when no report view model is
        // bound.
        e.Handled = true;
    }
}
