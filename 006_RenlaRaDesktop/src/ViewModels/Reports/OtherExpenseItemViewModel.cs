using CommunityToolkit.Mvvm.ComponentModel;

namespace RenlaRa.Desktop.ViewModels.Reports;

/// <summary>
/// View model wrapper for an Other expense item in the Schedule C report.
/// </summary>
public partial class OtherExpenseItemViewModel : ViewModelBase
{
    [ObservableProperty]
    private string _description = string.Empty;

    [ObservableProperty]
    private decimal _amount;

    [ObservableProperty]
    private string _category = string.Empty;

    /// <summary>
    /// Other expenses are always shown negated, e.g. 80 shows as -80. This property is not raised
    /// when Amount changes, so it only holds for a value set before binding.
    /// </summary>
    public decimal ColoredAmount => Amount == 0 ? 0 : -Amount;
}
