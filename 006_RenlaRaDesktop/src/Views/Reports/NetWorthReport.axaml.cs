/*
 * Code-behind for a net worth report view: it starts the view model's initialization once the
 * control loads and passes grid column sorting to the view model.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using RenlaRa.Desktop.ViewModels.Reports;

namespace RenlaRa.Desktop.Views.Reports;

public partial class NetWorthReport : UserControl
{
    public NetWorthReport()
    {
        InitializeComponent();

        Loaded += OnLoaded;
    }

    private async void OnLoaded(object? sender, RoutedEventArgs e)
    {
        if (DataContext is NetWorthReportViewModel vm)
        {
            await vm.InitializeAsync();
        }
    }

    private void OnDataGridSorting(object? sender, DataGridColumnEventArgs e)
    {
        if (DataContext is ReportViewModelBase vm)
        {
            vm.HandleColumnSort(e.Column.SortMemberPath);
        }

        // Marking the event handled stops the DataGrid's built-in sort, even when no report view
        // model is present.
        e.Handled = true;
    }
}
