/*
 * Avalonia user control whose constructor builds its visual tree from the paired XAML.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Settings;

public partial class EmailSettingsView : UserControl
{
    public EmailSettingsView()
    {
        InitializeComponent();
    }

    private void InitializeComponent()
    {
        Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
    }
}
