/*
 * Keeps each account group's expansion in step with whether it has accounts. When the view model
 * arrives as DataContext, the view watches its AccountGroups collection and hooks every group
 * added to it; when a group's HasAccounts changes, the view sets IsExpanded to match.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using Avalonia.Controls;
using RenlaRa.Desktop.ViewModels.Accounts;

namespace RenlaRa.Desktop.Views.Accounts;

public partial class AccountListView : UserControl
{
    public AccountListView()
    {
        InitializeComponent();
        DataContextChanged += OnDataContextChanged;
    }

    private void OnDataContextChanged(object? sender, EventArgs e)
    {
        if (DataContext is AccountListViewModel vm)
            vm.AccountGroups.CollectionChanged += OnGroupsCollectionChanged;
    }

    private void OnGroupsCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        if (e.OldItems != null)
            foreach (INotifyPropertyChanged item in e.OldItems)
                item.PropertyChanged -= OnGroupPropertyChanged;

        if (e.NewItems != null)
            foreach (INotifyPropertyChanged item in e.NewItems)
                item.PropertyChanged += OnGroupPropertyChanged;
    }

    private void OnGroupPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // This overwrites any expansion the user chose: a group that gains accounts opens, and one
        // left empty collapses.
        if (e.PropertyName == nameof(AccountGroupViewModel.HasAccounts) &&
            sender is AccountGroupViewModel group)
            group.IsExpanded = group.HasAccounts;
    }
}
