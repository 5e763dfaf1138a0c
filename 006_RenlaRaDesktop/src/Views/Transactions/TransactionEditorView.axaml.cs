using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Transactions;

/// <summary>
/// The transaction editor's form (TransactionEditorViewModel), used by the register and the banking centre.
/// </summary>
public partial class TransactionEditorView : UserControl
{
    public TransactionEditorView()
    {
        InitializeComponent();
    }
}
