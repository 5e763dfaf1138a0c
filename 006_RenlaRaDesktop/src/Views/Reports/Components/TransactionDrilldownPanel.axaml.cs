/*
 * Code-behind for a user control whose layout lives in its paired markup.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Reports.Components;

public partial class TransactionDrilldownPanel : UserControl
{
    public TransactionDrilldownPanel()
    {
        // Builds the markup-defined content; without this call the control shows nothing.
        InitializeComponent();
    }
}
