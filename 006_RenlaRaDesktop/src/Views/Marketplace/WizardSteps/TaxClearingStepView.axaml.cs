/*
 * Avalonia user control whose constructor loads its paired XAML layout.
 */
namespace RenlaRa.Desktop.Views.Marketplace.WizardSteps;

using Avalonia.Controls;

public partial class TaxClearingStepView : UserControl
{
    public TaxClearingStepView()
    {
        this.InitializeComponent();
    }
}
