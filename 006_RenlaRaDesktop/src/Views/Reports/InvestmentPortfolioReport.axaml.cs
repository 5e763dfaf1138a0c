/*
 * Starts the view model's asynchronous initialization whenever a matching data context is
 * assigned, and sends grid column sort clicks to the report view model.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Reports;

public partial class InvestmentPortfolioReport : UserControl
{
    public InvestmentPortfolioReport()
    {
        InitializeComponent();
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        if (DataContext is ViewModels.Reports.InvestmentPortfolioReportViewModel vm)
        {
            // The task is discarded, so exceptions from initialization aren't observed here.
            _ = vm.InitializeAsync();
        }
    }

    private void OnDataGridSorting(object? sender, DataGridColumnEventArgs e)
    {
        if (DataContext is ViewModels.Reports.ReportViewModelBase vm)
            vm.HandleColumnSort(e.Column.SortMemberPath);
        // Set even without a matching view model, which blocks the grid's built-in sorting in
        // every case.
        e.Handled = true;
    }
}
