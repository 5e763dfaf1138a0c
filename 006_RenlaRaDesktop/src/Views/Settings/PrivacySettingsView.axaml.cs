/*
 * Avalonia user control code-behind; the constructor only loads its paired XAML markup.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Settings;

public partial class PrivacySettingsView : UserControl
{
    public PrivacySettingsView()
    {
        InitializeComponent();
    }
}
