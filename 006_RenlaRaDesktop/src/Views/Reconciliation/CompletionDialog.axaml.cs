/*
 * Avalonia user control code-behind whose constructor only loads its markup.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Reconciliation;

public partial class CompletionDialog : UserControl
{
    public CompletionDialog()
    {
        // Builds the child controls from the paired markup; without it the control stays empty.
        InitializeComponent();
    }
}
