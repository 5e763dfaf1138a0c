using CommunityToolkit.Mvvm.ComponentModel;

namespace RenlaRa.Desktop.ViewModels.Reports;

/// <summary>
/// View model wrapper for an unmapped transaction group.
/// Categories that don't map to any Schedule C line item.
/// </summary>
public partial class UnmappedTransactionGroupViewModel : ViewModelBase
{
    [ObservableProperty]
    private string _category = string.Empty;

    [ObservableProperty]
    private int _transactionCount;

    [ObservableProperty]
    private decimal _amount;

    /// <summary>
    /// Reason holds the text explaining why the category has no line.
    /// </summary>
    [ObservableProperty]
    private string _reason = string.Empty;
}
