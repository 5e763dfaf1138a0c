using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Transactions.Components;

public partial class BatchEditDialog : UserControl
{
    /// <summary>
    /// Behaviour is bound via x:DataType BatchEditDialogViewModel; compiled bindings.
    /// </summary>
    public BatchEditDialog()
    {
        // Loads the XAML markup; named elements exist only after this.
        InitializeComponent();
    }
}
