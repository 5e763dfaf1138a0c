/*
 * Avalonia view code-behind that starts loading its report view model when one is assigned, and
 * sends grid column sorting to that view model.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using RenlaRa.Desktop.ViewModels.Reports;

namespace RenlaRa.Desktop.Views.Reports;

public partial class AssetSummaryReport : UserControl
{
    public AssetSummaryReport()
    {
        InitializeComponent();
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        if (DataContext is AssetSummaryReportViewModel vm)
        {
            vm.InitializeAsync();
        }
    }

    private void OnDataGridSorting(object? sender, DataGridColumnEventArgs e)
    {
        if (DataContext is ReportViewModelBase vm)
        {
            vm.HandleColumnSort(e.Column.SortMemberPath);
        }
        // Set even without a view model, so the grid's built-in sort is skipped and row order
        // comes only from the view model.
        e.Handled = true;
    }
}
