/*
 * Code-behind for an Avalonia user control whose content is defined in its paired XAML markup.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Bills;

#pragma warning disable CS1591
public partial class UpcomingBillsWidget : UserControl
{
    public UpcomingBillsWidget()
    {
        // Builds the control tree from that XAML, so child controls exist only after this call.
        InitializeComponent();
    }
}
#pragma warning restore CS1591
