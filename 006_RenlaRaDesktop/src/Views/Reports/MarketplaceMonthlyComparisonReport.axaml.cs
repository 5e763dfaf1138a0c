/*
 * Code-behind that starts the report view model's async initialization once the control loads and
 * hands data grid column sorting to the shared report view model base.
 */
using Avalonia.Controls;
using RenlaRa.Desktop.ViewModels.Reports;
using RenlaRa.Desktop.Views.Reports.Components;

namespace RenlaRa.Desktop.Views.Reports;

public partial class MarketplaceMonthlyComparisonReport : UserControl
{
    public MarketplaceMonthlyComparisonReport()
    {
        InitializeComponent();

        Loaded += OnLoaded;
    }

    private async void OnLoaded(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // Initialization runs only when the DataContext is this report's view model; any other
        // context skips it.
        if (DataContext is MarketplaceMonthlyComparisonReportViewModel viewModel)
        {
            await viewModel.InitializeAsync();
        }
    }

    private void OnDataGridSorting(object? sender, DataGridColumnEventArgs e)
    {
        // Backend Data Grid Sorting is turned off. We handle sorting in ViewModel
        if (DataContext is ReportViewModelBase vm)
        {
            vm.HandleColumnSort(e.Column.SortMemberPath);
        }
        // Marking the event handled stops the grid from applying its own sort on top of the view
        // model's.
        e.Handled = true;
    }
}
