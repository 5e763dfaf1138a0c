/*
 * Holds one collapsible group of subscription rows, with a name, a count and a monthly subtotal
 * that raise change notifications. Count is set separately from Items, and groups start expanded.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace RenlaRa.Desktop.ViewModels.Subscriptions;

public partial class SubscriptionGroup : ObservableObject
{
    [ObservableProperty]
    private string _groupName = "";

    [ObservableProperty]
    private int _count;

    [ObservableProperty]
    private string _monthlySubtotalFormatted = "$0.00";

    [ObservableProperty]
    private bool _isExpanded = true;

    public ObservableCollection<SubscriptionRowViewModel> Items { get; } = new();
}
