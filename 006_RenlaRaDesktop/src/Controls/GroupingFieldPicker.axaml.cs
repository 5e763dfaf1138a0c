using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Markup.Xaml;

namespace RenlaRa.Desktop.Controls;

/// <summary>
/// Three-level grouping-field picker.
///
/// Renders three rows, each with a paired set of dropdowns:
///   [Level 1] [field ▾] [option ▾]
///   [Level 2] [field ▾] [option ▾]
///   [Level 3] [field ▾] [option ▾]
///
/// The field dropdowns show "None" while nothing is picked. The Level 2 and
/// Level 3 rows are enabled or disabled by the host's data context, and a
/// summary line below the rows shows the host's description of the grouping.
/// </summary>
public partial class GroupingFieldPicker : UserControl
{
    /// <summary>
    /// Takes no arguments, so the host configures it only through its data context.
    /// </summary>
    public GroupingFieldPicker()
    {
        // Loads the markup, whose bindings expect a GroupingReportViewModel; the control sets no
        // data context itself, so it uses the one the host provides.
        InitializeComponent();
    }
}
