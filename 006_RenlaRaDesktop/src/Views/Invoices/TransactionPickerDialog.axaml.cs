using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Invoices;

/// <summary>
/// View for <see cref="ViewModels.Invoices.TransactionPickerDialogViewModel"/>; all state and
/// actions come from the view model.
/// </summary>
public partial class TransactionPickerDialog : UserControl
{
    public TransactionPickerDialog()
    {
        InitializeComponent();
    }
}
