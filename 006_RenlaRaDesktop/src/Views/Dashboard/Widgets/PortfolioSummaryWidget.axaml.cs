/*
 * Avalonia user control whose content comes entirely from its paired markup.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Dashboard.Widgets;

public partial class PortfolioSummaryWidget : UserControl
{
    /// <summary>
    /// InitializeComponent loads the paired AXAML markup when the control is constructed.
    /// </summary>
    public PortfolioSummaryWidget() => InitializeComponent();
}
