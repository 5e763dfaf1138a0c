/*
 * Avalonia user control whose constructor builds the layout declared in its paired markup.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Marketplace.WizardSteps;

public partial class TestDriveStepView : UserControl
{
    public TestDriveStepView()
    {
        InitializeComponent();
    }
}
