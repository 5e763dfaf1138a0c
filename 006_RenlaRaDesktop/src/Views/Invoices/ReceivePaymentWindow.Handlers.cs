using Avalonia.Input;
using RenlaRa.Desktop.ViewModels.Invoices;

namespace RenlaRa.Desktop.Views.Invoices;

public partial class ReceivePaymentWindow
{
    /// <summary>
    /// Enter in the amount or reference field records the payment when the form is valid.
    /// </summary>
    private void OnFieldEnter(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter && DataContext is ReceivePaymentDialogViewModel vm && vm.SavePaymentCommand.CanExecute(null))
        {
            vm.SavePaymentCommand.Execute(null);
            e.Handled = true;
        }
    }
}
