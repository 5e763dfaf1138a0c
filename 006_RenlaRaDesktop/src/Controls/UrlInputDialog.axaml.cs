/*
 * Window that asks for a URL, focuses its text box when opened, and closes with the trimmed text
 * as its result on Add, or null on Cancel.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace RenlaRa.Desktop.Controls;

public partial class UrlInputDialog : Window
{
    public UrlInputDialog()
    {
        InitializeComponent();
    }

    protected override void OnOpened(EventArgs e)
    {
        base.OnOpened(e);
        UrlTextBox.Focus();
    }

    private void OnAddClicked(object? sender, RoutedEventArgs e)
    {
        var url = UrlTextBox.Text?.Trim();
        // Blank or whitespace-only input keeps the dialog open, so Add does nothing until text is
        // entered.
        if (!string.IsNullOrWhiteSpace(url))
        {
            Close(url);
        }
    }

    private void OnCancelClicked(object? sender, RoutedEventArgs e)
    {
        // A null result marks cancellation, since Add never closes with an empty string.
        Close(null);
    }
}
