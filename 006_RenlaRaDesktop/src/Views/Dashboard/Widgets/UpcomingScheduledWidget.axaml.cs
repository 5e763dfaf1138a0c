/*
 * Avalonia user control whose constructor only loads its paired XAML markup.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Dashboard.Widgets;

public partial class UpcomingScheduledWidget : UserControl
{
    public UpcomingScheduledWidget()
    {
        InitializeComponent();
    }
}
