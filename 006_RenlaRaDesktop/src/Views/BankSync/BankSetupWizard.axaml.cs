/*
 * Avalonia user control whose content is defined entirely in markup.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.BankSync;

public partial class BankSetupWizard : UserControl
{
    public BankSetupWizard()
    {
        // Builds the markup-defined controls; they exist only after this call.
        InitializeComponent();
    }
}
