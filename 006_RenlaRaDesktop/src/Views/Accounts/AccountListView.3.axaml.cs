/*
 * Account list view tagged for the Accounts menu; its constructor only loads its XAML markup.
 */
using Avalonia.Controls;
using RenlaRa.Desktop.ViewModels.Accounts;

namespace RenlaRa.Desktop.Views.Accounts;

[NavigationMenuItem("Accounts", "Manage Accounts", DisplayOrder = 20)]
public partial class AccountListView : UserControl
{
    public AccountListView()
    {
        InitializeComponent();
    }
}
