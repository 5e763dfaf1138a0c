/*
 * Avalonia user control whose constructor only loads its XAML-defined layout.
 */
namespace RenlaRa.Desktop.Views.Setup;

using Avalonia.Controls;

public partial class ImportDataStepView : UserControl
{
    public ImportDataStepView()
    {
        InitializeComponent();
    }
}
