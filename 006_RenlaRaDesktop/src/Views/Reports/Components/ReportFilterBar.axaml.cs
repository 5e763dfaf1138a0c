/*
 * Avalonia user control whose constructor only loads its markup layout.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Reports.Components;

public partial class ReportFilterBar : UserControl
{
    public ReportFilterBar()
    {
        // Named child controls exist only after this call.
        InitializeComponent();
    }
}
