/*
 * Avalonia user control whose constructor only loads its markup-defined layout.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Import.Steps;

public partial class ImportProgressStep : UserControl
{
    public ImportProgressStep()
    {
        InitializeComponent();
    }
}
