using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Marketplace.WizardSteps;

/// <summary>
/// Platform selection step of the add-marketplace wizard: store details and platform choice.
/// </summary>
public partial class PlatformSelectionStepView : UserControl
{
    /// <summary>
    /// Loads the AXAML; its compiled bindings expect a WizardStep1ViewModel as DataContext.
    /// </summary>
    public PlatformSelectionStepView() => InitializeComponent();
}
