/*
 * Report view that passes grid column sorting to its bound report view model.
 */
using Avalonia.Controls;
using RenlaRa.Desktop.ViewModels.Reports;

namespace RenlaRa.Desktop.Views.Reports;

public partial class InvoicePaymentsReportView : UserControl
{
    public InvoicePaymentsReportView()
    {
        InitializeComponent();
    }

    private void OnDataGridSorting(object? sender, DataGridColumnEventArgs e)
    {
        if (DataContext is ReportViewModelBase vm)
        {
            vm.HandleColumnSort(e.Column.SortMemberPath);
        }
        // Set even without a matching view model, so the grid never sorts on its own.
        e.Handled = true;
    }
}
