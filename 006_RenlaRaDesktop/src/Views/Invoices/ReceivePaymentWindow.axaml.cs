/*
 * Avalonia window whose constructor loads the controls defined in its markup.
 */
using Avalonia.Controls;
namespace RenlaRa.Desktop.Views.Invoices
{
public partial class ReceivePaymentWindow : Window
{
public ReceivePaymentWindow()
{
InitializeComponent();
}
}
}
