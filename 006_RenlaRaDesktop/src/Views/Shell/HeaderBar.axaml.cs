/*
 * Forwards Enter and Escape in the header search box to the shell view model's search and
 * close-search commands.
 */
using Avalonia.Controls;
using Avalonia.Input;
using RenlaRa.Desktop.ViewModels.Shell;

namespace RenlaRa.Desktop.Views.Shell;

/// <summary>
/// Code-behind for HeaderBar - handles search keyboard shortcuts (Enter, Escape).
/// </summary>
public partial class HeaderBar : UserControl
{
    public HeaderBar()
    {
        InitializeComponent();
    }

    private void SearchBox_KeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            // If DataContext isn't an AppShellViewModel the key does nothing; e.Handled is never
            // set, so the event keeps routing.
            if (DataContext is AppShellViewModel vm)
            {
                vm.SearchDocumentationCommand.Execute(null);
            }
        }
        else if (e.Key == Key.Escape)
        {
            if (DataContext is AppShellViewModel vm)
            {
                vm.CloseDocSearchCommand.Execute(null);
            }
        }
    }
}
