/*
 * Avalonia user control code-behind whose constructor only loads the control's XAML-defined
 * content.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace RenlaRa.Desktop.Views.BankSync.Components
{
    public partial class SyncResultsPanel : UserControl
    {
        public SyncResultsPanel()
        {
            // Builds the XAML-declared children; without it the control stays empty.
            InitializeComponent();
        }
    }
}
