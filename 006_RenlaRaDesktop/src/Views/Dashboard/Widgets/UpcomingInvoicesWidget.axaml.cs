using Avalonia.Controls;
using Avalonia.Input;

namespace RenlaRa.Desktop.Views.Dashboard.Widgets;

/// <summary>
/// Code-behind for <see cref="UpcomingInvoicesWidget"/>.
/// </summary>
public partial class UpcomingInvoicesWidget : UserControl
{
    /// <summary>
    /// Initializes a new instance of the <see cref="UpcomingInvoicesWidget"/> class.
    /// </summary>
    public UpcomingInvoicesWidget()
    {
        // Loads the markup, whose compiled bindings expect a DataContext of type
        // UpcomingInvoicesWidgetViewModel.
        InitializeComponent();
    }
}
