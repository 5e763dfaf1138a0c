using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace RenlaRa.Desktop.Views.Invoices;

public partial class RecordPaymentDialog : UserControl
{
    public RecordPaymentDialog()
    {
        // Bindings expect a RecordPaymentDialogViewModel DataContext, which this view never sets itself.
        InitializeComponent();
    }
}
