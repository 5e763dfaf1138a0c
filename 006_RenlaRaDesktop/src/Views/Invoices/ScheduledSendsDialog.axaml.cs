using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Invoices;

public partial class ScheduledSendsDialog : UserControl
{
    public ScheduledSendsDialog()
    {
        // Loads the paired XAML, whose bindings expect a ScheduledSendsViewModel
        // DataContext.
        InitializeComponent();
    }
}
