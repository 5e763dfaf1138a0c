using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace RenlaRa.Desktop.Views.Reports.Components;

/// <summary>
/// Inline expanded panel on a P&amp;L report row that lists the underlying transactions for the
/// expanded category, with a per-line "Export to CSV" button.
/// </summary>
public partial class PLLineDetailPanel : UserControl
{
    public PLLineDetailPanel()
    {
        // Loads the markup, whose compiled bindings expect a PLLineItemViewModel as DataContext.
        InitializeComponent();
    }
}
