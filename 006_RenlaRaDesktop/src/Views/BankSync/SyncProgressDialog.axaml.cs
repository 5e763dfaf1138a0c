/*
 * Creates an Avalonia user control whose content is defined in its paired XAML.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.BankSync;

public partial class SyncProgressDialog : UserControl
{
    public SyncProgressDialog()
    {
        // Loads the XAML; controls it defines exist only after this call.
        this.InitializeComponent(true);
    }
}
