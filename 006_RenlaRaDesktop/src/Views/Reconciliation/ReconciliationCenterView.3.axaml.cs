using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Reconciliation;

public partial class ReconciliationCenterView : UserControl
{
    /// <summary>
    /// Avalonia code-behind; must stay partial to pair with the generated XAML part.
    /// </summary>
    public ReconciliationCenterView()
    {
        // Loads the XAML layout; controls are unusable until this runs.
        InitializeComponent();
    }
}
