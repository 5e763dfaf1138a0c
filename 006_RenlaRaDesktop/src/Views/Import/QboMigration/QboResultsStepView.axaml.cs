using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Import.QboMigration;

/// <summary>
/// Last step of the QuickBooks migration: what was created and imported, and any errors.
/// </summary>
public partial class QboResultsStepView : UserControl
{
    public QboResultsStepView()
    {
        InitializeComponent();
    }
}
