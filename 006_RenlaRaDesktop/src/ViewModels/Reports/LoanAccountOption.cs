/*
 * Holds one loan account as an observable item whose ToString returns Name, so any control showing
 * it as text shows the name.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace RenlaRa.Desktop.ViewModels.Reports;

public partial class LoanAccountOption : ViewModelBase
{
    [ObservableProperty]
    private Guid _accountId;

    [ObservableProperty]
    private string _name = string.Empty;

    [ObservableProperty]
    private string _accountType = string.Empty;

    public override string ToString() => Name;
}
