/*
 * Forwards pointer presses, button clicks and menu clicks on a service card to the bound card view
 * model. Each handler acts only when DataContext is a BankServiceCardViewModel; otherwise it does
 * nothing and leaves the event unhandled, so it keeps routing. Button and menu handlers make the
 * same view-model calls, so edit and duplicate behave alike from either.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace RenlaRa.Desktop.Views.Services;

public partial class ServicesView : UserControl
{
    public ServicesView()
    {
        // Loads the markup; it must run before any named control is used.
        InitializeComponent();
    }

    private void OnServiceCardPressed(object? sender, PointerPressedEventArgs e)
    {
        if (DataContext is ViewModels.Services.BankServiceCardViewModel vm)
        {
            vm.OnCardSelected();
            // Marking it handled stops the press from bubbling up to parent controls.
            e.Handled = true;
        }
    }

    private void OnEditButtonClick(object? sender, RoutedEventArgs e)
    {
        if (DataContext is ViewModels.Services.BankServiceCardViewModel vm)
        {
            vm.OnEdit();
            e.Handled = true;
        }
    }

    private void OnDuplicateButtonClick(object? sender, RoutedEventArgs e)
    {
        if (DataContext is ViewModels.Services.BankServiceCardViewModel vm)
        {
            vm.OnDuplicate();
            e.Handled = true;
        }
    }

    /// <summary>
    /// Same effect as OnEditButtonClick, reached from the menu.
    /// </summary>
    private void OnEditMenuClick(object? sender, RoutedEventArgs e)
    {
        if (DataContext is ViewModels.Services.BankServiceCardViewModel vm)
        {
            vm.OnEdit();
            e.Handled = true;
        }
    }

    private void OnDuplicateMenuClick(object? sender, RoutedEventArgs e)
    {
        if (DataContext is ViewModels.Services.BankServiceCardViewModel vm)
        {
            vm.OnDuplicate();
            e.Handled = true;
        }
    }

    private void OnDeactivateMenuClick(object? sender, RoutedEventArgs e)
    {
        if (DataContext is ViewModels.Services.BankServiceCardViewModel vm)
        {
            vm.OnDeactivate();
            e.Handled = true;
        }
    }

    private void OnReactivateMenuClick(object? sender, RoutedEventArgs e)
    {
        if (DataContext is ViewModels.Services.BankServiceCardViewModel vm)
        {
            vm.OnReactivate();
            e.Handled = true;
        }
    }

    /// <summary>
    /// Delete goes straight to the view model; no confirmation happens here.
    /// </summary>
    private void OnDeleteMenuClick(object? sender, RoutedEventArgs e)
    {
        if (DataContext is ViewModels.Services.BankServiceCardViewModel vm)
        {
            vm.OnDelete();
            e.Handled = true;
        }
    }
}
