/*
 * Code-behind for an Avalonia user control; construction only loads its XAML layout.
 */
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using RenlaRa.Desktop.ViewModels.Accounts;

namespace RenlaRa.Desktop.Views.Accounts;

public partial class AccountListView : UserControl
{
    public AccountListView()
    {
        // Builds the controls declared in the paired XAML file.
        InitializeComponent();
    }
}
