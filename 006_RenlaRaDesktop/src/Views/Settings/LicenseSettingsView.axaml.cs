/*
 * Avalonia user control whose constructor only builds its layout from markup.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Settings;

public partial class LicenseSettingsView : UserControl
{
    #pragma warning disable AXN0001
    public LicenseSettingsView()
    {
        // Without this call the control renders with no child elements.
        InitializeComponent();
    }
    #pragma warning restore AXN0001
}
