/*
 * Avalonia user control whose constructor builds its visual tree from the paired XAML markup.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Transactions.Components;

public partial class TransactionFilterPanel : UserControl
{
    public TransactionFilterPanel()
    {
        InitializeComponent();
    }
}
