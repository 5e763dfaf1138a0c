using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Layout;

namespace RenlaRa.Desktop.Views.Payees;

/// <summary>
/// Dialog for Payee Tools — lists groups of similar payees with search, confidence and sort filters,
/// lets the user pick a winner per group and merge one group or all selected groups.
/// </summary>
public partial class PayeeToolsDialog : UserControl
{
    public PayeeToolsDialog()
    {
        // Loads the XAML; bindings expect a PayeeToolsViewModel DataContext, which this
        // constructor never sets, and read its Merge property.
        InitializeComponent();
    }
}
