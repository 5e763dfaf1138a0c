/*
 * Avalonia user control whose only logic is loading its XAML-defined layout.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Reconciliation;

public partial class ReconciliationCenterView : UserControl
{
    /// <summary>
    /// Without InitializeComponent the paired XAML never loads, leaving the view empty.
    /// </summary>
    public ReconciliationCenterView() => InitializeComponent();
}
