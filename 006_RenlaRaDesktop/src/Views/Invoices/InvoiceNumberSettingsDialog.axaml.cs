/*
 * Code-behind for an Avalonia user control whose layout is defined in markup.
 */
using Avalonia.Controls;
namespace RenlaRa.Desktop.Views.Invoices;

public partial class InvoiceNumberSettingsDialog : UserControl
{
    /// <summary>
    /// InitializeComponent loads the markup; without it the control shows nothing.
    /// </summary>
    public InvoiceNumberSettingsDialog() { InitializeComponent(); }
}
