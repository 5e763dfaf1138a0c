using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace RenlaRa.Desktop.Views.Reports.Components;

public partial class LineDetailPanel : UserControl
{
    /// <summary>
    /// Layout and bindings come from LineDetailPanel.axaml; DataContext must be a
    /// ScheduleCLineItemViewModel (the report's selected line).
    /// </summary>
    public LineDetailPanel()
    {
        InitializeComponent();
    }
}
