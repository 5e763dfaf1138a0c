/*
 * Code-behind for an Avalonia user control whose constructor loads its markup-defined layout.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Setup;

public partial class SetupWizardDialog : UserControl
{
    public SetupWizardDialog()
    {
        InitializeComponent(true);
    }
}
