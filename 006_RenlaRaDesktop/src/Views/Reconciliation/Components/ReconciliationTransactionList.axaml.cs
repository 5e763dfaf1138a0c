/*
 * Code-behind for a user control whose layout is defined in Avalonia XAML markup.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace RenlaRa.Desktop.Views.Reconciliation.Components;

public partial class ReconciliationTransactionList : UserControl
{
    public ReconciliationTransactionList()
    {
        // Loads the control's XAML content; without this call the control stays empty.
        InitializeComponent();
    }
}
