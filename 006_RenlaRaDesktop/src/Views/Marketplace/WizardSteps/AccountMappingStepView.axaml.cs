/*
 * Avalonia user control whose constructor loads its XAML-defined layout before use.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace RenlaRa.Desktop.Views.Marketplace.WizardSteps;

public partial class AccountMappingStepView : UserControl
{
    public AccountMappingStepView()
    {
        InitializeComponent();
    }
}
