/*
 * Code-behind for a user control whose content is defined in its paired markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace RenlaRa.Desktop.Views.Dashboard.Widgets;

public partial class SpendingPieChartWidget : UserControl
{
    /// <summary>
    /// Without this load call, the control renders empty.
    /// </summary>
    public SpendingPieChartWidget()
        => AvaloniaXamlLoader.Load(this);
}
