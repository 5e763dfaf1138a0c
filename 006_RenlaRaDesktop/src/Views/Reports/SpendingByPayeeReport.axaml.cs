/*
 * Connects this report view's UI events to its view model. When the view loads, it starts the view
 * model's async initialization. Selecting a row runs a drill-down command, and column sorting is
 * passed to the view model. Pressing a group or category header toggles whether it is expanded.
 * Each handler acts only when the DataContext or the pressed element's Tag has the expected type;
 * otherwise it does nothing.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using RenlaRa.Desktop.ViewModels.Reports;

namespace RenlaRa.Desktop.Views.Reports;

/// <summary>
/// Code-behind for SpendingByPayeeReport.axaml
/// </summary>
public partial class SpendingByPayeeReport : UserControl
{
    public SpendingByPayeeReport()
    {
        InitializeComponent();
        // Waiting for Loaded lets DataContext be assigned after construction, before
        // InitializeAsync runs.
        Loaded += OnLoaded;
    }

    private async void OnLoaded(object? sender, RoutedEventArgs e)
    {
        if (DataContext is SpendingByPayeeReportViewModel vm)
        {
            await vm.InitializeAsync();
        }
    }

    private void OnRowSelected(object? sender, SelectionChangedEventArgs e)
    {
        var grid = sender as DataGrid;
        if (grid is null) return;
        var row = grid.SelectedItem as PayeeSpendingRowViewModel;
        if (row is null) return;

        if (DataContext is SpendingByPayeeReportViewModel vm)
        {
            vm.DrillDownToTransactionsCommand.Execute(row);
            // Clearing the selection lets the same row be picked again to drill down again. The
            // SelectionChanged this raises returns early because SelectedItem is then null.
            grid.SelectedItem = null;
        }
    }

    private void OnDataGridSorting(object? sender, DataGridColumnEventArgs e)
    {
        if (DataContext is ReportViewModelBase vm)
            vm.HandleColumnSort(e.Column.SortMemberPath);
        // The event is marked handled even without a matching view model, so the grid's built-in
        // sorting never runs. Ordering comes only from HandleColumnSort with the column's
        // SortMemberPath.
        e.Handled = true;
    }

    private void OnPayeeGroupHeaderPressed(object? sender, PointerPressedEventArgs e)
    {
        if (sender is Border { Tag: PayeeDetailGroupViewModel group })
        {
            group.IsExpanded = !group.IsExpanded;
            // Marking the press handled keeps it from bubbling up to ancestor elements.
            e.Handled = true;
        }
    }

    private void OnCategoryRowPressed(object? sender, PointerPressedEventArgs e)
    {
        if (sender is Border { Tag: PayeeCategoryRowViewModel row })
        {
            row.IsExpanded = !row.IsExpanded;
            e.Handled = true;
        }
    }
}
