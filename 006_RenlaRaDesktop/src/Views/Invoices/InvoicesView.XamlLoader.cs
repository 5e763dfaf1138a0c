/*
 * Loads this view's Avalonia XAML markup into a given InvoicesView instance.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

namespace RenlaRa.Desktop.Views.Invoices;

public partial class InvoicesView : UserControl
{
    /// <summary>
    /// Static, so the caller must pass the view to be loaded.
    /// </summary>
    private static void InitializeComponent(InvoicesView view) => AvaloniaXamlLoader.Load(view);
}
