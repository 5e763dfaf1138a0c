/*
 * Avalonia user control whose constructor only loads its markup-defined layout through
 * InitializeComponent.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Settings;

public partial class MarketDataSettingsView : UserControl
{
    public MarketDataSettingsView()
    {
        InitializeComponent();
    }
}
