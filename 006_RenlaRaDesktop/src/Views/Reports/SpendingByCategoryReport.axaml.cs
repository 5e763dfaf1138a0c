/*
 * Forwards the report view's UI events to its view model. When the control loads, it starts the
 * view model's async initialization. Selecting a grid row runs a drill-down command, and column
 * sort clicks are sent to the view model. Pressing a group or subcategory header flips its
 * expanded state.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using RenlaRa.Desktop.ViewModels.Reports;

namespace RenlaRa.Desktop.Views.Reports;

public partial class SpendingByCategoryReport : UserControl
{
    public SpendingByCategoryReport()
    {
        InitializeComponent();
        Loaded += OnLoaded;
    }

    private async void OnLoaded(object? sender, RoutedEventArgs e)
    {
        // Initialization happens only if the DataContext is already this view model type when
        // Loaded fires.
        if (DataContext is SpendingByCategoryReportViewModel vm)
            await vm.InitializeAsync();
    }

    private void OnRowSelected(object? sender, SelectionChangedEventArgs e)
    {
        if (sender is not DataGrid dg) return;

        if (dg.SelectedItem is CategorySpendingRowViewModel row &&
            DataContext is SpendingByCategoryReportViewModel vm)
        {
            vm.DrillDownToTransactionsCommand.Execute(row);
            // Clearing the selection lets the same row be chosen again. The resulting null
            // selection fails the type check above, so it is ignored.
            dg.SelectedItem = null;
        }
    }

    private void OnDataGridSorting(object? sender, DataGridColumnEventArgs e)
    {
        if (DataContext is ReportViewModelBase rvm)
            rvm.HandleColumnSort(e.Column.SortMemberPath);
        // Marking the event handled suppresses the grid's built-in sort, even when there is no
        // report view model to sort.
        e.Handled = true;
    }

    private void OnCategoryGroupHeaderPressed(object? sender, PointerPressedEventArgs e)
    {
        if (sender is Border border && border.Tag is RenlaRa.Desktop.ViewModels.Reports.CategoryDetailGroupViewModel group)
            group.IsExpanded = !group.IsExpanded;
    }

    private void OnSubcategoryRowPressed(object? sender, PointerPressedEventArgs e)
    {
        if (sender is Border border && border.Tag is RenlaRa.Desktop.ViewModels.Reports.SubcategoryDetailRowViewModel subRow)
        {
            subRow.IsExpanded = !subRow.IsExpanded;
            // Marking the press handled stops it from bubbling to handlers on enclosing elements.
            e.Handled = true;
        }
    }
}
