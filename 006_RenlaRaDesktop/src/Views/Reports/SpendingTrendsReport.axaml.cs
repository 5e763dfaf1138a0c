/*
 * Code-behind for a report view: it initializes the view model once loaded, turns a grid row
 * selection into a month drilldown, and routes column sort requests to the view model.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using RenlaRa.Desktop.ViewModels.Reports;

namespace RenlaRa.Desktop.Views.Reports;

public partial class SpendingTrendsReport : UserControl
{
    public SpendingTrendsReport()
    {
        InitializeComponent();
        Loaded += OnLoaded;
    }

    private async void OnLoaded(object? sender, RoutedEventArgs e)
    {
        if (DataContext is SpendingTrendsReportViewModel vm)
            await vm.InitializeAsync();
    }

    private void OnRowSelected(object? sender, SelectionChangedEventArgs e)
    {
        if (sender is DataGrid dg && dg.SelectedItem is MonthlySpendingRow row)
        {
            if (DataContext is SpendingTrendsReportViewModel vm)
            {
                vm.DrilldownMonthCommand.Execute(row);
                // Clearing the selection lets the same row trigger the drilldown again.
                dg.SelectedItem = null;
            }
        }
    }

    private void OnDataGridSorting(object? sender, DataGridColumnEventArgs e)
    {
        if (DataContext is ReportViewModelBase vm)
            vm.HandleColumnSort(e.Column.SortMemberPath);
        // Marking it handled stops the grid's built-in sort.
        e.Handled = true;
    }
}
