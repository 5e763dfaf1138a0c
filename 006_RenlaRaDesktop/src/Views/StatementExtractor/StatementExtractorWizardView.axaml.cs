/*
 * Avalonia user control code-behind whose constructor loads the paired XAML layout.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.StatementExtractor;

public partial class StatementExtractorWizardView : UserControl
{
    public StatementExtractorWizardView()
    {
        InitializeComponent();
    }
}
