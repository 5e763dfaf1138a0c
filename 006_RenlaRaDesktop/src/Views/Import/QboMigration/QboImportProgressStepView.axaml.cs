/*
 * Code-behind for an Avalonia user control whose layout is defined in XAML.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Import.QboMigration
{
    public partial class QboImportProgressStepView : UserControl
    {
        public QboImportProgressStepView()
        {
            // Builds the control from its XAML markup; skipping this leaves the view empty.
            InitializeComponent();
        }
    }
}
