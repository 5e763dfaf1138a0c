using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace RenlaRa.Desktop.Views.Setup;

/// <summary>
/// Setup wizard step where the user decides whether to sync investment
/// accounts via SnapTrade. Selecting "Yes" reveals a "Connect with SnapTrade"
/// button.
/// </summary>
public partial class InvestmentSyncStepView : UserControl
{
    /// <summary>
    /// Compiled bindings assume the inherited DataContext is a SetupWizardViewModel; this
    /// constructor never sets one.
    /// </summary>
    public InvestmentSyncStepView()
    {
        InitializeComponent();
    }
}
