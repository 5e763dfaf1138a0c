/*
 * Links the tax summary view to its view model: once loaded, it starts the view model's async
 * initialization, and presses on two headers toggle view model state. Each handler does nothing
 * unless DataContext is a TaxSummaryReportViewModel.
 */
using Avalonia.Interactivity;
using Avalonia.Controls;
using Avalonia.Input;
using RenlaRa.Desktop.ViewModels.Reports;

namespace RenlaRa.Desktop.Views.Reports;

/// <summary>
/// Code-behind for TaxSummaryReport view.
/// Handles async initialization when view is loaded.
/// </summary>
public partial class TaxSummaryReport : UserControl
{
    public TaxSummaryReport()
    {
        InitializeComponent();
        // Waiting for Loaded means the DataContext check runs after the control is attached, not
        // during construction.
        Loaded += OnLoaded;
    }

    /// <summary>
    /// Being async void, this returns at the first await, so the view keeps responding while
    /// InitializeAsync runs.
    /// </summary>
    private async void OnLoaded(object? sender, RoutedEventArgs e)
    {
        if (DataContext is TaxSummaryReportViewModel viewModel)
        {
            await viewModel.InitializeAsync();
        }
    }

    private void OnDeductibleHeaderPressed(object? sender, PointerPressedEventArgs e)
    {
        if (DataContext is TaxSummaryReportViewModel viewModel)
        {
            viewModel.ToggleDeductible();
        }
    }

    private void OnOtherExpensesHeaderPressed(object? sender, PointerPressedEventArgs e)
    {
        if (DataContext is TaxSummaryReportViewModel viewModel)
        {
            viewModel.ToggleOtherExpenses();
        }
    }
}
