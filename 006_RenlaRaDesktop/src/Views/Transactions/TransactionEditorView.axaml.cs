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

    // The view is reused for each transaction opened, so each one starts at the top.
    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        EditorScrollViewer.ScrollToHome();
    }
}
