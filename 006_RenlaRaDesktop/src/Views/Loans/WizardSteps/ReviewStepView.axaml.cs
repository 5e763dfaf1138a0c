/*
 * Code-behind that loads the review step's markup when the view is created.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Loans.WizardSteps;

public partial class ReviewStepView : UserControl
{
    public ReviewStepView()
    {
        InitializeComponent();
    }
}
