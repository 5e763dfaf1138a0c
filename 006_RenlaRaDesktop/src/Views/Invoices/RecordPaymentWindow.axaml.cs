/*
 * Avalonia window code-behind whose constructor only builds the layout declared in its XAML.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Invoices;

public partial class RecordPaymentWindow : Window
{
    public RecordPaymentWindow()
    {
        InitializeComponent();
    }
}
