/*
 * An Avalonia user control whose constructor only builds its layout from the paired XAML markup.
 */
using Avalonia;
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Investments;

public partial class InvestmentTransactionDialog : UserControl
{
    public InvestmentTransactionDialog()
    {
        InitializeComponent();
    }
}
