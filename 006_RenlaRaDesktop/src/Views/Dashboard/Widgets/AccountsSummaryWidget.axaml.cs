/*
 * Avalonia user control whose constructor just loads its markup layout.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Dashboard.Widgets;

public partial class AccountsSummaryWidget : UserControl
{
    public AccountsSummaryWidget()
    {
        // Builds the control tree from the paired AXAML markup.
        InitializeComponent();
    }
}
