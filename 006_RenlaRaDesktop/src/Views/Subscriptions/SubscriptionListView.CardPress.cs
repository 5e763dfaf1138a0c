/*
 * Turns a pointer press on a subscription card into the list view model's open-detail command,
 * passing the pressed row's Id, when both data contexts have the expected types.
 */
using Avalonia.Controls;
using Avalonia.Input;
using RenlaRa.Desktop.ViewModels.Subscriptions;
using Avalonia.Markup.Xaml;

namespace RenlaRa.Desktop.Views.Subscriptions;

public partial class SubscriptionListView : UserControl
{
    public SubscriptionListView()
    {
        InitializeComponent();
    }

    private void CardBorder_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // Presses whose sender is not a Border bound to a row view model do nothing.
        if (sender is Border border && border.DataContext is SubscriptionRowViewModel row)
        {
            if (DataContext is SubscriptionListViewModel vm)
            {
                vm.OpenDetailCommand.Execute(row.Id);
            }
        }
    }
}
