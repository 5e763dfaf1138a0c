/*
 * Avalonia user control whose layout is defined in its paired AXAML markup.
 */
using Avalonia.Controls;
using RenlaRa.Desktop.ViewModels.Settings;

namespace RenlaRa.Desktop.Views.Settings;

public partial class FeaturesSettingsView : UserControl
{
    /// <summary>
    /// Loads the AXAML layout; without this call the control shows nothing.
    /// </summary>
    public FeaturesSettingsView() => InitializeComponent();
}
