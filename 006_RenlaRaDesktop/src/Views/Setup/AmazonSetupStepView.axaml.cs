/*
 * Avalonia user control whose constructor only loads its markup-defined layout.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Setup;

public partial class AmazonSetupStepView : UserControl
{
    public AmazonSetupStepView()
    {
        // Builds the controls declared in the paired markup file.
        InitializeComponent();
    }
}
