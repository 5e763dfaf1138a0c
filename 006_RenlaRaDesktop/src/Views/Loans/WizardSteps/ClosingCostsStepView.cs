/*
 * Avalonia user control whose constructor only builds its markup-defined layout.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Loans.WizardSteps;

public partial class ClosingCostsStepView : UserControl
{
    public ClosingCostsStepView()
    {
        // Named child controls are unavailable until this call completes.
        InitializeComponent();
    }
}
