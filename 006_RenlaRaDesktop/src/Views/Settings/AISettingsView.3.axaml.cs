/*
 * Avalonia user control whose constructor builds its layout from the XAML markup.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Settings;

public partial class AISettingsView : UserControl
{
    public AISettingsView()
    {
        // Named controls from the markup exist only after this call returns.
        InitializeComponent();
    }
}
