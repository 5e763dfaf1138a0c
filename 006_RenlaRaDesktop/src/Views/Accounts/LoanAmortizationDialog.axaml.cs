/*
 * Avalonia user control code-behind whose constructor only loads its XAML-defined layout.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Accounts;

public partial class LoanAmortizationDialog : UserControl
{
    public LoanAmortizationDialog()
    {
        InitializeComponent();
    }
}
