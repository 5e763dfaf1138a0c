using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Loans.WizardSteps;

/// <summary>
/// Loan application wizard step — Details (account name, property, loan terms, PMI, escrow).
/// </summary>
public partial class LoanDetailsStepView : UserControl
{
    /// <summary>
    /// Created by the wizard; fields bind to the DataContext the wizard assigns to this step.
    /// </summary>
    public LoanDetailsStepView()
    {
        // Loads the AXAML layout; bindings resolve only after this runs.
        InitializeComponent();
    }
}
