/*
 * Avalonia user control whose constructor only loads its markup-defined layout.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Dashboard.Widgets;

public partial class SpendingWidget : UserControl
{
    public SpendingWidget()
    {
        // Builds the child controls from markup; without it the widget stays empty.
        InitializeComponent();
    }
}
