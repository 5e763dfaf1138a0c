/*
 * Avalonia user control whose constructor loads its XAML layout.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace RenlaRa.Desktop.Views.Transactions;

public partial class TransactionEditorDialog : UserControl
{
    public TransactionEditorDialog()
    {
        // Named child controls exist only after this call.
        InitializeComponent();
    }
}
