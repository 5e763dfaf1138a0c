/*
 * Starts loading when a LoanSummaryReportViewModel becomes the data context, and hands DataGrid
 * column sorting to the view model.
 */
using System;
using Avalonia.Controls;
using RenlaRa.Desktop.ViewModels.Reports;

namespace RenlaRa.Desktop.Views.Reports;

public partial class LoanSummaryReport : UserControl
{
    public LoanSummaryReport()
    {
        InitializeComponent();
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        if (DataContext is LoanSummaryReportViewModel vm)
        {
            vm.InitializeAsync();
        }
    }

    private void OnDataGridSorting(object? sender, DataGridColumnEventArgs e)
    {
        if (DataContext is ReportViewModelBase vm)
        {
            vm.HandleColumnSort(e.Column.SortMemberPath);
        }
        // Marking the event handled stops the DataGrid's own sort, so only the view model orders
        // the rows.
        e.Handled = true;
    }
}
