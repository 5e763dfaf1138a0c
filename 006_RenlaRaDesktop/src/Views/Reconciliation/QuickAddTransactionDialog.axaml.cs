/*
 * Avalonia user control whose constructor loads its layout from the paired XAML markup.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Reconciliation;

public partial class QuickAddTransactionDialog : UserControl
{
    public QuickAddTransactionDialog()
    {
        InitializeComponent();
    }
}
