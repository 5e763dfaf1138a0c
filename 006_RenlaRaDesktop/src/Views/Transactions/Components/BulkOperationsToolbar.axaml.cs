/*
 * Code-behind for a toolbar that applies bulk category, payee and tag changes by forwarding clicks
 * to the TransactionListViewModel in its DataContext. Each dropdown follows the same sequence:
 * when its flyout opens, the view model is asked to refresh that option list; an item, apply or
 * clear click runs the matching command; then the flyout is looked up by name and hidden. If
 * DataContext is not that view model, the handlers do nothing.
 */
using System;

using Avalonia.Controls;
using Avalonia.Interactivity;

using RenlaRa.Desktop.ViewModels.Transactions;

namespace RenlaRa.Desktop.Views.Transactions.Components;

public partial class BulkOperationsToolbar : UserControl
{
    public BulkOperationsToolbar()
    {
        InitializeComponent();
    }

    private void OnCategoryFlyoutOpening(object sender, EventArgs e)
    {
        if (DataContext is TransactionListViewModel vm)
            vm.RefreshBulkCategoryOptionsPublic();
    }

    private void OnCategoryItemClick(object sender, RoutedEventArgs e)
    {
        // Each option button's DataContext carries its category name, so clicks from buttons with
        // a null or non-string context are ignored.
        if (sender is not Button { DataContext: string categoryName })
            return;
        if (DataContext is TransactionListViewModel vm)
        {
            vm.SetCategoryForSelectedCommand.Execute(categoryName);
            CloseCategoryFlyout();
        }
    }

    private void OnClearCategoryClick(object sender, RoutedEventArgs e)
    {
        if (DataContext is TransactionListViewModel vm)
        {
            // Passing null to the same command clears the category instead of setting one.
            vm.SetCategoryForSelectedCommand.Execute(null);
            CloseCategoryFlyout();
        }
    }

    /// <summary>
    /// The null-conditional calls make this a no-op if no control is named SetCategoryDropDown or
    /// it has no flyout.
    /// </summary>
    private void CloseCategoryFlyout() => this.FindControl<DropDownButton>("SetCategoryDropDown")?.Flyout?.Hide();

    private void OnPayeeFlyoutOpening(object sender, EventArgs e)
    {
        if (DataContext is TransactionListViewModel vm)
            vm.RefreshBulkPayeeOptionsPublic();
    }

    private void OnPayeeItemClick(object sender, RoutedEventArgs e)
    {
        if (sender is not Button { DataContext: string payeeName })
            return;
        if (DataContext is TransactionListViewModel vm)
        {
            vm.SetPayeeForSelectedCommand.Execute(payeeName);
            ClosePayeeFlyout();
        }
    }

    private void OnClearPayeeClick(object sender, RoutedEventArgs e)
    {
        if (DataContext is TransactionListViewModel vm)
        {
            // Null clears the payee, as with categories.
            vm.SetPayeeForSelectedCommand.Execute(null);
            ClosePayeeFlyout();
        }
    }

    private void ClosePayeeFlyout() => this.FindControl<DropDownButton>("SetPayeeDropDown")?.Flyout?.Hide();

    private void OnTagsFlyoutOpening(object sender, EventArgs e)
    {
        if (DataContext is TransactionListViewModel vm)
            vm.RefreshBulkTagOptionsPublic();
    }

    private void OnApplyTagsClick(object sender, RoutedEventArgs e)
    {
        if (DataContext is TransactionListViewModel vm)
        {
            // No tag list is passed here, only null.
            vm.ApplySelectedTagsCommand.Execute(null);
            CloseTagsFlyout();
        }
    }

    private void OnClearTagsClick(object sender, RoutedEventArgs e)
    {
        if (DataContext is TransactionListViewModel vm)
        {
            vm.ClearTagsForSelectedCommand.Execute(null);
            CloseTagsFlyout();
        }
    }

    private void CloseTagsFlyout() => this.FindControl<DropDownButton>("SetTagsDropDown")?.Flyout?.Hide();
}
