/*
 * Avalonia user control whose constructor builds its markup-defined layout through
 * InitializeComponent.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Loans.WizardSteps;

public partial class FirstStatementStepView : UserControl
{
    public FirstStatementStepView()
    {
        InitializeComponent();
    }
}
