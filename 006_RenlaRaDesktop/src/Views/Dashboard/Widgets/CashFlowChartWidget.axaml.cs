using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace RenlaRa.Desktop.Views.Dashboard.Widgets;

/// <summary>
/// Code-behind for the cash flow card; layout and bindings come from the paired XAML.
/// </summary>
public partial class CashFlowChartWidget : UserControl
{
    public CashFlowChartWidget() => InitializeComponent(loadXaml: true);

    // InitializeComponent is the one Avalonia's name generator writes from the .axaml.
}
