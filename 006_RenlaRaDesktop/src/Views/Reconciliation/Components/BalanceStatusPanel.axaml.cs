/*
 * Constructs the user control by loading its Avalonia markup layout.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Reconciliation.Components;

public partial class BalanceStatusPanel : UserControl
{
    public BalanceStatusPanel()
    {
        InitializeComponent();
    }
}
