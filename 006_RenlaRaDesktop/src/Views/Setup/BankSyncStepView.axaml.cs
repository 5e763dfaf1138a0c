using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Setup;

/// <summary>
/// Setup wizard step 5: how bank transactions come in; the SimpleFIN button asks the wizard to
/// open the connection settings.
/// </summary>
public partial class BankSyncStepView : UserControl
{
    public BankSyncStepView()
    {
        InitializeComponent();
    }
}
