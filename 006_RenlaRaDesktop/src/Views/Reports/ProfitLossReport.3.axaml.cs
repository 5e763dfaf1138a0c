/*
 * Avalonia user control with no logic beyond loading its markup.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Reports;

public partial class ProfitLossReport : UserControl
{
    public ProfitLossReport()
    {
        // Builds the controls declared in the AXAML layout.
        InitializeComponent();
    }
}
