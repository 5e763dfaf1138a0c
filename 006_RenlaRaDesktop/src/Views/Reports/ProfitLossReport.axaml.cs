/*
 * Wires a profit and loss report view to its view model: once loaded, the view model is
 * initialized, and pointer presses, sort requests and row selections are passed on to it. Each
 * handler does nothing unless the DataContext is of the expected view model type.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using RenlaRa.Desktop.ViewModels.Reports;
namespace RenlaRa.Desktop.Views.Reports;
/// <summary>Profit &amp; Loss report – collapsible revenue / expense sections.</summary>
public partial class ProfitLossReport : UserControl
{
    public ProfitLossReport()
    {
        InitializeComponent();
        // Initialization waits for Loaded; if the DataContext is not yet a
        // ProfitLossReportViewModel at that moment, no data is loaded.
        Loaded += OnLoaded;
    }

    private async void OnLoaded(object? sender, RoutedEventArgs e)
    {
        if (DataContext is ProfitLossReportViewModel vm) await vm.InitializeAsync();
    }

    private void OnRevenueSectionHeaderPressed(object? sender, PointerPressedEventArgs e)
    {
        if (DataContext is ProfitLossReportViewModel vm) vm.IsRevenueExpanded = !vm.IsRevenueExpanded;
    }

    private void OnCogsSectionHeaderPressed(object? sender, PointerPressedEventArgs e)
    {
        if (DataContext is ProfitLossReportViewModel vm) vm.IsCogsExpanded = !vm.IsCogsExpanded;
    }

    private void OnOpExSectionHeaderPressed(object? sender, PointerPressedEventArgs e)
    {
        if (DataContext is ProfitLossReportViewModel vm) vm.IsOpExExpanded = !vm.IsOpExExpanded;
    }

    private void OnOtherSectionHeaderPressed(object? sender, PointerPressedEventArgs e)
    {
        if (DataContext is ProfitLossReportViewModel vm) vm.IsOtherExpanded = !vm.IsOtherExpanded;
    }

    private void OnExpenseGroupHeaderPressed(object? sender, PointerPressedEventArgs e)
    {
        // The pressed Border's Tag carries the group, so one handler serves every expense group.
        if (sender is not Border { Tag: PLExpenseGroupViewModel group }) return;
        if (DataContext is not ProfitLossReportViewModel vm) return;
        group.IsExpanded = !group.IsExpanded;
        // The group's own flag is flipped first, then the view model is told by name.
        vm.ToggleExpenseGroup(group.GroupName);
    }

    private void OnDataGridSorting(object? sender, DataGridColumnEventArgs e)
    {
        if (DataContext is ReportViewModelBase vm)
            vm.HandleColumnSort(e.Column.SortMemberPath);
        // Marked handled in every case, so the grid never applies its built-in sort.
        e.Handled = true;
    }

    private void OnPLRowSelected(object? sender, SelectionChangedEventArgs e)
    {
        if (sender is not DataGrid dg) return;
        if (dg.SelectedItem is not PLLineItemViewModel row) return;
        if (DataContext is not ProfitLossReportViewModel vm) return;
        if (row.IsClickable)
            vm.SelectLineCommand.Execute(row);
        // Clearing the selection lets the same row be chosen again; the SelectionChanged this
        // raises stops at the row check because SelectedItem is then null.
        dg.SelectedItem = null;
    }
}
