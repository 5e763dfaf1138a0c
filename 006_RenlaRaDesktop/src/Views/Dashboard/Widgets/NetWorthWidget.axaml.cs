/*
 * Avalonia user control whose constructor loads its XAML-defined layout through
 * InitializeComponent.
 */
namespace RenlaRa.Desktop.Views.Dashboard.Widgets;

using global::Avalonia.Controls;

public partial class NetWorthWidget : UserControl
{
    public NetWorthWidget()
    {
        InitializeComponent();
    }
}
