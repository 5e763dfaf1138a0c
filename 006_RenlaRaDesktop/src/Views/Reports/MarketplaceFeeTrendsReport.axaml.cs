/*
 * Connects the report view to its view model: loading starts the model's async setup, and grid
 * sort clicks go to the model as the column's sort member path.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using RenlaRa.Desktop.ViewModels.Reports;
using System;

namespace RenlaRa.Desktop.Views.Reports;

public partial class MarketplaceFeeTrendsReport : UserControl
{
    public MarketplaceFeeTrendsReport()
    {
        InitializeComponent();
        Loaded += OnLoaded;
    }

    private async void OnLoaded(object? sender, RoutedEventArgs e)
    {
        if (DataContext is MarketplaceFeeTrendsReportViewModel viewModel)
        {
            await viewModel.InitializeAsync();
        }
    }

    private void OnDataGridSorting(object? sender, DataGridColumnEventArgs e)
    {
        if (DataContext is ReportViewModelBase viewModel)
        {
            viewModel.HandleColumnSort(e.Column.SortMemberPath);
        }

        // Setting Handled stops the grid's built-in sort, so row order comes from the view model
        // alone.
        e.Handled = true;
    }
}
