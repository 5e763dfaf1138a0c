/*
 * Dialog window whose Save and Cancel handlers close it with true or false; while it closes, it
 * hands its Close method to a LineItemDialogViewModel data context.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using RenlaRa.Desktop.ViewModels.Invoices;

namespace RenlaRa.Desktop.Views.Invoices;

public partial class LineItemDialog : Window
{
    public LineItemDialog()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The true passed to Close becomes the result of a ShowDialog call awaiting this window.
    /// </summary>
    private void OnSave(object? sender, RoutedEventArgs e) => Close(true);

    private void OnCancel(object? sender, RoutedEventArgs e) => Close(false);

    protected override void OnClosing(WindowClosingEventArgs e)
    {
        if (DataContext is LineItemDialogViewModel vm)
        {
            vm.DialogResult = Close;
        }
        base.OnClosing(e);
    }
}
