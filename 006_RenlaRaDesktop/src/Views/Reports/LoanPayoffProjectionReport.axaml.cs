/*
 * Loads the control's XAML layout, then hands the loading work to the report view model each time
 * one is assigned.
 */
using System;
using Avalonia.Controls;
using RenlaRa.Desktop.ViewModels.Reports;

namespace RenlaRa.Desktop.Views.Reports;

/// <summary>
/// Code-behind for LoanPayoffProjectionReport.
/// Triggers report initialization when DataContext changes.
/// </summary>
public partial class LoanPayoffProjectionReport : UserControl
{
    public LoanPayoffProjectionReport()
    {
        InitializeComponent();
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);

        if (DataContext is LoanPayoffProjectionReportViewModel vm)
        {
            // The task is discarded rather than awaited, so the handler returns at once; a null
            // DataContext or any other type starts nothing.
            _ = vm.InitializeAsync();
        }
    }
}
