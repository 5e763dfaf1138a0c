/*
 * Code-behind that passes user actions in an income-versus-expense report view to its view model.
 * When the view loads, it starts the view model's asynchronous initialization. Selecting a grid
 * row runs the month drilldown command, and column sorting is handed to the view model. Pressing a
 * tagged border flips the expansion of a month group, section or category row.
 */
using Avalonia.Controls;
using Avalonia.Input;
using RenlaRa.Desktop.ViewModels.Reports;

namespace RenlaRa.Desktop.Views.Reports
{
    public partial class IncomeVsExpenseReport : UserControl
    {
        public IncomeVsExpenseReport()
        {
            InitializeComponent();
            // Initialization waits for Loaded and uses whatever DataContext is set by then; any
            // other type means nothing is loaded.
            Loaded += OnLoaded;
        }

        private async void OnLoaded(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            if (DataContext is IncomeVsExpenseReportViewModel vm)
            {
                await vm.InitializeAsync();
            }
        }

        private void OnRowSelected(object? sender, SelectionChangedEventArgs e)
        {
            if (sender is DataGrid grid && grid.SelectedItem is MonthlyIncomeExpenseRowViewModel row)
            {
                if (DataContext is IncomeVsExpenseReportViewModel vm)
                {
                    vm.DrilldownMonthCommand.Execute(row);
                    // Clearing the selection lets the same row be chosen again for another
                    // drilldown; the SelectionChanged this raises finds no selected row and does
                    // nothing.
                    grid.SelectedItem = null; // Reset
                }
            }
        }

        private void OnDataGridSorting(object? sender, DataGridColumnEventArgs e)
        {
            if (DataContext is ReportViewModelBase vm)
            {
                vm.HandleColumnSort(e.Column.SortMemberPath);
            }
            // Marked handled even without a view model, so the grid never sorts itself and row
            // order comes only from HandleColumnSort.
            e.Handled = true;
        }

        /// <summary>
        /// The border's Tag carries the group; marking the press handled keeps it from bubbling to
        /// outer press handlers.
        /// </summary>
        private void OnMonthGroupHeaderPressed(object? sender, PointerPressedEventArgs e)
        {
            if (sender is Border border && border.Tag is MonthDetailGroupViewModel group)
            {
                group.IsExpanded = !group.IsExpanded;
                e.Handled = true;
            }
        }

        private void OnSectionRowPressed(object? sender, PointerPressedEventArgs e)
        {
            if (sender is Border border && border.Tag is IncomeExpenseSectionViewModel section)
            {
                section.IsExpanded = !section.IsExpanded;
                e.Handled = true;
            }
        }

        private void OnCategoryRowPressed(object? sender, PointerPressedEventArgs e)
        {
            if (sender is Border border && border.Tag is IncomeExpenseCategoryRowViewModel row)
            {
                row.IsExpanded = !row.IsExpanded;
                e.Handled = true;
            }
        }
    }
}
