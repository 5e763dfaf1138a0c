/*
 * Turns a pointer press on a comparison row's Border into a drill-down, handing the row stored in
 * the Border's Tag to the view model's command.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using RenlaRa.Desktop.ViewModels.Reports;

namespace RenlaRa.Desktop.Views.Reports;

public partial class ProfitLossComparisonReport : UserControl
{
    private void OnComparisonRowPressed(object? sender, PointerPressedEventArgs e)
    {
        if (DataContext is not ProfitLossComparisonReportViewModel vm) return;
        // Presses on anything but a Border tagged with a ComparisonLineRow do nothing.
        if (sender is not Border { Tag: ComparisonLineRow row }) return;
        vm.DrillDownCommand.Execute(row);
    }
}
