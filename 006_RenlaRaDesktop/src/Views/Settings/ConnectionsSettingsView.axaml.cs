/*
 * Avalonia user control code-behind whose constructor only loads its markup-defined layout through
 * InitializeComponent.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Settings;

public partial class ConnectionsSettingsView : UserControl
{
    public ConnectionsSettingsView()
    {
        InitializeComponent();
    }
}
