/*
 * Avalonia user control whose constructor only loads its markup layout.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Settings;

public partial class BrokerSyncSettingsView : UserControl
{
    public BrokerSyncSettingsView()
    {
        // Without this call, no markup-defined content is built.
        InitializeComponent();
    }
}
