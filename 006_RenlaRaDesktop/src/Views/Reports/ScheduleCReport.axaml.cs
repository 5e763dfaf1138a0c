using Avalonia.Controls;
using Avalonia.Input;
using RenlaRa.Desktop.ViewModels.Reports;

namespace RenlaRa.Desktop.Views.Reports;

/// <summary>
/// Schedule C report view.
/// </summary>
public partial class ScheduleCReport : UserControl
{
    public ScheduleCReport()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Trigger <see cref="ScheduleCReportViewModel.InitializeAsync"/> after the view model is wired up.
    /// </summary>
    protected override void OnDataContextChanged(System.EventArgs e)
    {
        base.OnDataContextChanged(e);
        // This runs on every data-context change, so each newly assigned view model of this type
        // is initialized once more.
        if (DataContext is ScheduleCReportViewModel vm)
        {
            vm.InitializeAsync();
        }
    }

    private void OnPartIHeaderPressed(object? sender, PointerPressedEventArgs e)
    {
        // Presses made while the data context is not this view model type do nothing.
        if (DataContext is ScheduleCReportViewModel vm)
        {
            vm.TogglePartI();
        }
    }

    private void OnPartIIHeaderPressed(object? sender, PointerPressedEventArgs e)
    {
        if (DataContext is ScheduleCReportViewModel vm)
        {
            vm.TogglePartII();
        }
    }
}
