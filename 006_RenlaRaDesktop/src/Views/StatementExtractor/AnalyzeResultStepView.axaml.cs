/*
 * Avalonia user control code-behind whose constructor only loads its AXAML-defined layout.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.StatementExtractor;

public partial class AnalyzeResultStepView : UserControl
{
    public AnalyzeResultStepView()
    {
        // Without this call, the control's declared content never gets built.
        InitializeComponent();
    }
}
