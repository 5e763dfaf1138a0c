/*
 * Avalonia user control whose constructor builds its layout from the paired markup file.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Settings;

public partial class GeneralSettingsView : UserControl
{
    public GeneralSettingsView()
    {
        InitializeComponent();
    }
}
