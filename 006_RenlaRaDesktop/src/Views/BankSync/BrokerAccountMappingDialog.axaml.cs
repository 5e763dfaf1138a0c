/*
 * Avalonia user control whose visuals are defined in paired AXAML markup.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.BankSync;

public partial class BrokerAccountMappingDialog : UserControl
{
    public BrokerAccountMappingDialog()
    {
        // Loads the markup's controls, so it must run before anything uses them.
        InitializeComponent();
    }
}
