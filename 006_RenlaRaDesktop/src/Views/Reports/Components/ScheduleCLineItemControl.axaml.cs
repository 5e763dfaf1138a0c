using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Reports.Components;

/// <summary>
/// One line item in the Schedule C summary (or in the details drill-down).
/// Renders line number + descriptor + amount. The whole row is a Button so
/// (when a context is supplied) a single click drills through to the underlying
/// transactions.
/// </summary>
public partial class ScheduleCLineItemControl : UserControl
{
    public ScheduleCLineItemControl()
    {
        // Loads the markup; its compiled bindings expect a ScheduleCLineItemViewModel DataContext
        // and pass that item as the drill-down command parameter.
        InitializeComponent();
    }
}
