/*
 * Avalonia user control whose constructor only loads its markup-defined layout.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace RenlaRa.Desktop.Views.Setup;

public partial class FeatureSelectionStepView : UserControl
{
    public FeatureSelectionStepView()
    {
        // Without this call the markup's child controls are never created.
        InitializeComponent();
    }
}
