/*
 * Avalonia user control whose constructor only loads its markup-defined layout.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Dashboard.Widgets;

public partial class SubscriptionsWidget : UserControl
{
    public SubscriptionsWidget()
    {
        // Builds the child controls from the paired .axaml file.
        InitializeComponent();
    }
}
