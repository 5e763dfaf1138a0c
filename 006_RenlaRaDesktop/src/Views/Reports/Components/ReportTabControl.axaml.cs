/*
 * Code-behind for a user control that only loads its markup layout.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Reports.Components;

public partial class ReportTabControl : UserControl
{
    public ReportTabControl()
    {
        // Without this call, the control renders no content.
        InitializeComponent();
    }
}
