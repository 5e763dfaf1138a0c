/*
 * Creates the view, whose only setup step is InitializeComponent.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Settings;

public partial class ShortcutsView : UserControl
{
    public ShortcutsView()
    {
        InitializeComponent();
    }
}
