/*
 * Avalonia user control whose constructor only builds its declared layout.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Settings
{
    public partial class BackupSettingsView : UserControl
    {
        public BackupSettingsView()
        {
            // Loads the paired AXAML markup into this control.
            InitializeComponent();
        }
    }
}
