using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace RenlaRa.Desktop.Views.Reconciliation
{
    /// <summary>
    /// Code-behind for the reconciliation history dialog; bindings are compiled in the XAML.
    /// </summary>
    public class ReconciliationHistoryView : UserControl
    {
        public ReconciliationHistoryView()
        {
            InitializeComponent(true);
        }

        /// <summary>
        /// Passing false skips loading the XAML, leaving the control without content.
        /// </summary>
        public void InitializeComponent(bool loadXaml = true)
        {
            if (loadXaml)
            {
                AvaloniaXamlLoader.Load(this);
            }
        }
    }
}
