using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace RenlaRa.Desktop.Views.Reconciliation
{
    /// <summary>
    /// Code-behind for the reconciliation history dialog; bindings are compiled in the XAML.
    /// </summary>
    public partial class ReconciliationHistoryView : UserControl
    {
        public ReconciliationHistoryView()
        {
            InitializeComponent(true);
        }

        // InitializeComponent: made by the Avalonia name generator from ReconciliationHistoryView.axaml
    }
}
