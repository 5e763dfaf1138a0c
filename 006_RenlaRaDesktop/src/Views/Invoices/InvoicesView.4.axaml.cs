/*
 * Avalonia user control for invoices, split across partial class files; its constructor only loads
 * the markup-defined layout.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using RenlaRa.Application.Queries.Customers;
using RenlaRa.Desktop.Helpers;
using RenlaRa.Desktop.ViewModels.Invoices;

namespace RenlaRa.Desktop.Views.Invoices;

public partial class InvoicesView : UserControl
{
    public InvoicesView()
    {
        // Builds the controls declared in the matching axaml markup, so it must run before any
        // named control is used.
        InitializeComponent();
    }
}
