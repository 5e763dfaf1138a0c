/*
 * Dashboard widget user control whose constructor builds its layout from the paired AXAML markup.
 */
namespace RenlaRa.Desktop.Views.Dashboard.Widgets;

using Avalonia.Controls;

public partial class RecentTransactionsWidget : UserControl
{
    public RecentTransactionsWidget()
    {
        this.InitializeComponent();
    }
}
