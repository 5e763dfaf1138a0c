/*
 * Avalonia user control whose only code loads its markup-defined layout.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Invoices;

public partial class RecurringInvoiceDeliveryDialog : UserControl
{
    /// <summary>
    /// Child controls exist only after InitializeComponent runs.
    /// </summary>
    public RecurringInvoiceDeliveryDialog() => InitializeComponent();
}
