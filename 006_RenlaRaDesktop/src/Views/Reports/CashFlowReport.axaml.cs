/*
 * Connects the cash-flow report view to its view model: on load it initializes a
 * CashFlowReportViewModel context, a row picked in either grid triggers a category drill-down, and
 * column sorting goes to the view model.
 */
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using RenlaRa.Desktop.ViewModels.Reports;
using RenlaRa.Desktop.Views.Reports.Components;

namespace RenlaRa.Desktop.Views.Reports;

public partial class CashFlowReport : UserControl
{
    public CashFlowReport()
    {
        InitializeComponent();
        // Initialization waits for Loaded because a data context can only be assigned after the
        // constructor has run.
        Loaded += OnLoaded;
    }

    private async void OnLoaded(object? sender, RoutedEventArgs e)
    {
        if (DataContext is CashFlowReportViewModel vm)
            await vm.InitializeAsync();
    }

    private void OnIncomeRowSelected(object? sender, SelectionChangedEventArgs e)
    {
        // Clearing the selection re-raises this event, but a null SelectedItem fails this check,
        // so no second drill-down runs.
        if (sender is DataGrid dg && dg.SelectedItem is CashFlowLineItemViewModel item)
        {
            if (DataContext is CashFlowReportViewModel vm)
            {
                vm.DrilldownCategoryCommand.Execute(item);
                dg.SelectedItem = null; // Clear selection after drill-down
            }
        }
    }

    private void OnExpenseRowSelected(object? sender, SelectionChangedEventArgs e)
    {
        if (sender is DataGrid dg && dg.SelectedItem is CashFlowLineItemViewModel item)
        {
            if (DataContext is CashFlowReportViewModel vm)
            {
                vm.DrilldownCategoryCommand.Execute(item);
                dg.SelectedItem = null; // Clear selection after drill-down
            }
        }
    }

    private void OnDataGridSorting(object? sender, DataGridColumnEventArgs e)
    {
        if (DataContext is ReportViewModelBase vm)
        {
            vm.HandleColumnSort(e.Column.SortMemberPath);
        }
        // Handling the event stops the grid's own sort, leaving row order to the view model.
        e.Handled = true;
    }

    // InitializeComponent(bool loadXaml = true) is generated from CashFlowReport.axaml.
}
