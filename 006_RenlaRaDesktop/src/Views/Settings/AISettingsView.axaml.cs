/*
 * Avalonia user control whose constructor only loads its markup-defined layout.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace RenlaRa.Desktop.Views.Settings;

public partial class AISettingsView : UserControl
{
    public AISettingsView()
    {
        // Without this call, the markup's child controls are never created.
        InitializeComponent();
    }
}
