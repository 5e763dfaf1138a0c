/*
 * Avalonia user control whose constructor only loads its markup-defined content.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Settings;

public partial class FeaturesSettingsView : UserControl
{
    public FeaturesSettingsView()
    {
        // Builds the child controls from the paired markup file; without it the control stays
        // empty.
        InitializeComponent();
    }
}
