/*
 * Code-behind that turns a pointer press on a customer card into that customer's SelectCommand,
 * and Enter in the search box into the view model's SearchCommand.
 */
using Avalonia.Input;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using RenlaRa.Desktop.ViewModels.Customers;

namespace RenlaRa.Desktop.Views.Customers;

public partial class CustomersView : UserControl
{
    public CustomersView()
    {
        InitializeComponent();
    }

    private void OnCustomerCardPressed(object? sender, PointerPressedEventArgs e)
    {
        // Only a Border whose DataContext is a CustomerItemViewModel selects; other senders are
        // ignored.
        if (sender is Border { DataContext: CustomerItemViewModel customer })
        {
            customer.SelectCommand.Execute(null);
        }
    }

    private void OnSearchKeyDown(object? sender, KeyEventArgs e)
    {
        // Other keys, or a DataContext that isn't a CustomersViewModel, do nothing.
        if (e.Key == Key.Enter && DataContext is CustomersViewModel vm)
        {
            vm.SearchCommand.Execute(null);
        }
    }
}
