/*
 * Starts the report view model's async initialization once the control loads, and sends grid
 * column sorting to the view model instead.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using RenlaRa.Desktop.ViewModels.Reports;

namespace RenlaRa.Desktop.Views.Reports;

public partial class MarketplaceProductProfitReport : UserControl
{
    public MarketplaceProductProfitReport()
    {
        InitializeComponent();
        Loaded += OnLoaded;
    }

    private async void OnLoaded(object? sender, RoutedEventArgs e)
    {
        if (DataContext is MarketplaceProductProfitReportViewModel vm)
        {
            await vm.InitializeAsync();
        }
    }

    private void OnDataGridSorting(object? sender, Avalonia.Controls.DataGridColumnEventArgs e)
    {
        if (DataContext is RenlaRa.Desktop.ViewModels.Reports.ReportViewModelBase vm)
        {
            vm.HandleColumnSort(e.Column.SortMemberPath);
        }
        // Handled is set even without a matching view model, so the grid never sorts its rows
        // itself.
        e.Handled = true;
    }
}
