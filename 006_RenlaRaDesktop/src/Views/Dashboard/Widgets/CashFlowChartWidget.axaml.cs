using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace RenlaRa.Desktop.Views.Dashboard.Widgets;

/// <summary>
/// Code-behind for the cash flow card; layout and bindings come from the paired XAML.
/// </summary>
public class CashFlowChartWidget : UserControl
{
    public CashFlowChartWidget() => InitializeComponent(loadXaml: true);

    /// <summary>
    /// Passing false skips loading the XAML, leaving the control without content.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml) AvaloniaXamlLoader.Load(this);
    }
}
