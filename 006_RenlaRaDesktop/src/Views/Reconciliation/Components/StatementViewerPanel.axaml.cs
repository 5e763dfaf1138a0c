/*
 * Avalonia user control whose constructor only loads its markup-defined layout.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Reconciliation.Components;

public partial class StatementViewerPanel : UserControl
{
    public StatementViewerPanel()
    {
        InitializeComponent();
    }
}
