/*
 * Forwards user input from the services list to view-model commands and holds no state of its own.
 * Each handler finds its target through the DataContext of the control that raised the event, and
 * does nothing when that is not the expected view-model type.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using RenlaRa.Desktop.ViewModels.Services;

namespace RenlaRa.Desktop.Views.Services;

public partial class ServicesView : UserControl
{
    public ServicesView()
    {
        InitializeComponent();
    }

    private void OnSearchKeyDown(object? sender, KeyEventArgs e)
    {
        // Only the Enter key starts a search; other keys pass through untouched, so typing alone
        // never runs the search.
        if (e.Key == Key.Enter)
        {
            if (DataContext is ServicesViewModel vm)
                vm.SearchCommand.Execute(null);
        }
    }

    private void OnServiceCardPressed(object? sender, PointerPressedEventArgs e)
    {
        // The pressed Border's DataContext is the service item bound to that card, so a press
        // selects exactly the card it landed on.
        if (sender is Border border && border.DataContext is ServiceItemViewModel item)
        {
            item.SelectCommand.Execute(null);
        }
    }

    private void OnEditButtonClick(object? sender, RoutedEventArgs e)
    {
        if (sender is Button btn && btn.DataContext is ServiceItemViewModel item)
        {
            item.EditCommand.Execute(null);
            // Marking the click handled stops it from bubbling to ancestor handlers of the same
            // routed event.
            e.Handled = true;
        }
    }

    private void OnDuplicateButtonClick(object? sender, RoutedEventArgs e)
    {
        if (sender is Button btn && btn.DataContext is ServiceItemViewModel item)
        {
            item.DuplicateCommand.Execute(null);
            e.Handled = true;
        }
    }

    private void OnEditMenuClick(object? sender, RoutedEventArgs e)
    {
        // Context-menu items reach the item the same way as the buttons and run the matching
        // command, but they leave the event unhandled.
        if (sender is MenuItem mi && mi.DataContext is ServiceItemViewModel item)
            item.EditCommand.Execute(null);
    }

    private void OnDuplicateMenuClick(object? sender, RoutedEventArgs e)
    {
        if (sender is MenuItem mi && mi.DataContext is ServiceItemViewModel item)
            item.DuplicateCommand.Execute(null);
    }

    private void OnDeactivateMenuClick(object? sender, RoutedEventArgs e)
    {
        if (sender is MenuItem mi && mi.DataContext is ServiceItemViewModel item)
            item.DeactivateCommand.Execute(null);
    }

    private void OnReactivateMenuClick(object? sender, RoutedEventArgs e)
    {
        if (sender is MenuItem mi && mi.DataContext is ServiceItemViewModel item)
            item.ReactivateCommand.Execute(null);
    }

    private void OnDeleteMenuClick(object? sender, RoutedEventArgs e)
    {
        if (sender is MenuItem mi && mi.DataContext is ServiceItemViewModel item)
            item.DeleteCommand.Execute(null);
    }
}
