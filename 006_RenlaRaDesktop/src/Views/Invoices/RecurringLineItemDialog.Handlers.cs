using Avalonia.Controls;
using RenlaRa.Desktop.ViewModels.Invoices;

namespace RenlaRa.Desktop.Views.Invoices;

public partial class RecurringLineItemDialog
{
    /// <summary>
    /// Picking a service from the full list selects it like a search result does.
    /// </summary>
    private async void OnServicePicked(object? sender, SelectionChangedEventArgs e)
    {
        if (sender is ComboBox { SelectedItem: ServiceLookupItem service } combo
            && DataContext is RecurringLineItemDialogViewModel vm)
        {
            await vm.SelectServiceAsync(service);
            combo.SelectedItem = null;
        }
    }
}
