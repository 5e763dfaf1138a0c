using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Reconciliation;

public partial class ReconciliationCenterView : UserControl
{
    // Constructor: the constructor built is the one in ReconciliationCenterView.axaml.cs
}
