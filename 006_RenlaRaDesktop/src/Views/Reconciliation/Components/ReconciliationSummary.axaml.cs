/*
 * Avalonia user control with no logic of its own; its content comes from its paired markup.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Reconciliation.Components
{
    public partial class ReconciliationSummary : UserControl
    {
        public ReconciliationSummary()
        {
            // Without loading the markup here, the control would show nothing.
            InitializeComponent(loadXaml: true);
        }
    }
}
