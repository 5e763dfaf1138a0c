/*
 * Code-behind for an Avalonia user control with no logic beyond construction.
 */
#pragma warning disable XAML1000
using Avalonia.Controls;
#pragma warning restore XAML1000

namespace RenlaRa.Desktop.Views.Invoices;

public partial class InvoicePaymentsView : UserControl
{
    public InvoicePaymentsView()
    {
        // Loads the control's paired markup; without this call the view would show nothing.
        InitializeComponent();
    }
}
