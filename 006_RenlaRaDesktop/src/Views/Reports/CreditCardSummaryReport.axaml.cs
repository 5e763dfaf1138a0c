/*
 * View code-behind that starts the view model's initialization when one is assigned and hands grid
 * column sorting to the view model.
 */
using System;
using Avalonia.Controls;
using RenlaRa.Desktop.ViewModels.Reports;

namespace RenlaRa.Desktop.Views.Reports;

public partial class CreditCardSummaryReport : UserControl
{
    public CreditCardSummaryReport()
    {
        InitializeComponent();
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        if (DataContext is CreditCardSummaryReportViewModel vm)
        {
            // Runs on each DataContext change to this view model type, so assigning one again
            // starts initialization again.
            vm.InitializeAsync();
        }
    }

    private void OnDataGridSorting(object? sender, DataGridColumnEventArgs e)
    {
        // Let the VM handle sorting
        if (DataContext is ReportViewModelBase vm)
        {
            vm.HandleColumnSort(e.Column.SortMemberPath);
        }
        // Set even without a matching view model, so the grid's built-in sort never runs.
        e.Handled = true;
    }
}
