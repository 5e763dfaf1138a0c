/*
 * Code-behind for an Avalonia user control whose layout comes from markup.
 */
using Avalonia.Controls;
using Avalonia.Input;

namespace RenlaRa.Desktop.Views.Reconciliation;

public partial class AdjustmentDialog : UserControl
{
    public AdjustmentDialog()
    {
        // Builds the control tree from the paired markup.
        InitializeComponent();
    }
}
