/*
 * Avalonia window whose construction only loads its paired XAML layout.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace RenlaRa.Desktop.Views.BankSync;

public partial class PlaidLinkWindow : Window
{
    public PlaidLinkWindow()
    {
        InitializeComponent();
    }
}
