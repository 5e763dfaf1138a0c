/*
 * Passes each clicked DataGrid column's sort path to the report view model and stops the grid from
 * sorting rows itself.
 */
using Avalonia.Controls;
using RenlaRa.Desktop.ViewModels.Reports;

namespace RenlaRa.Desktop.Views.Reports;

public partial class BudgetVsActualReport : UserControl
{
    public BudgetVsActualReport()
    {
        InitializeComponent();
    }

    private void OnDataGridSorting(object? sender, DataGridColumnEventArgs e)
    {
        if (DataContext is ReportViewModelBase vm)
            vm.HandleColumnSort(e.Column.SortMemberPath);
        // Runs even without a report view model, so the grid's built-in sorting never happens.
        e.Handled = true;
    }
}
