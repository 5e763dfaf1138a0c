/*
 * Avalonia user control code-behind whose constructor only loads the control's paired XAML layout.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Dashboard.Widgets;

public partial class ActionItemsWidget : UserControl
{
    public ActionItemsWidget()
    {
        InitializeComponent();
    }
}
