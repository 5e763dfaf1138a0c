/*
 * Avalonia report view that hands grid column sorting to the bound report view model.
 */
using Avalonia.Controls;
using RenlaRa.Desktop.ViewModels.Reports;

namespace RenlaRa.Desktop.Views.Reports;

public partial class Report1099SummaryView : UserControl
{
    public Report1099SummaryView()
    {
        InitializeComponent();
    }

    private void OnDataGridSorting(object? sender, DataGridColumnEventArgs e)
    {
        if (DataContext is ReportViewModelBase vm)
        {
            vm.HandleColumnSort(e.Column.SortMemberPath);
        }
        // Marked handled so the DataGrid skips its own sort, even when no report view model is
        // bound.
        e.Handled = true;
    }
}
