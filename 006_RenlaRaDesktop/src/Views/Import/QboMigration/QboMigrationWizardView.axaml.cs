/*
 * Avalonia user control whose constructor only loads its XAML-defined layout.
 */
using Avalonia.Controls;
using RenlaRa.Desktop.Controls;

namespace RenlaRa.Desktop.Views.Import.QboMigration;

public partial class QboMigrationWizardView : UserControl
{
    public QboMigrationWizardView()
    {
        // Builds the markup's controls; named elements are unavailable before this call.
        InitializeComponent();
    }
}
