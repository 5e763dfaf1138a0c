using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Loans;

/// <summary>
/// Mortgage setup wizard that uses the shared WizardShell.
/// </summary>
public partial class MortgageWizardDialog : UserControl
{
    public MortgageWizardDialog()
    {
        // Loads the XAML, whose data templates map each step view model to its view.
        InitializeComponent();
    }
}
