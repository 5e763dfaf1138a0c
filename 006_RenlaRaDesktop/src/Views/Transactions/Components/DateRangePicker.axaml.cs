using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Transactions.Components;

/// <summary>
/// Reusable date-range picker. Consumers bind FromDate / ToDate (the
/// standard TransactionsFilter / ReconciliationFilter shape) and the
/// inline preset row applies the corresponding range to the parent
/// view-model.
/// </summary>
public partial class DateRangePicker : UserControl
{
    public DateRangePicker()
    {
        // Loads the paired XAML markup; without this call the control shows nothing and no
        // bindings attach.
        InitializeComponent();
    }
}
