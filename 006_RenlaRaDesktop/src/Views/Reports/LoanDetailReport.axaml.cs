/*
 * Shows the loan detail report; once loaded, it has a loan-detail view model initialize, and grid
 * sort clicks go to the report view model instead of the grid's own sorting.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using RenlaRa.Desktop.ViewModels.Reports;

namespace RenlaRa.Desktop.Views.Reports;

public partial class LoanDetailReport : UserControl
{
    public LoanDetailReport()
    {
        InitializeComponent();
        Loaded += OnLoaded;
    }

    private async void OnLoaded(object? sender, RoutedEventArgs e)
    {
        if (DataContext is ViewModels.Reports.LoanDetailReportViewModel vm)
        {
            await vm.InitializeAsync();
        }
    }

    private void OnDataGridSorting(object? sender, DataGridColumnEventArgs e)
    {
        if (DataContext is ReportViewModelBase vm)
            vm.HandleColumnSort(e.Column.SortMemberPath);
        // Set even when no report view model is attached, so the grid never sorts its rows by
        // itself.
        e.Handled = true;
    }
}
