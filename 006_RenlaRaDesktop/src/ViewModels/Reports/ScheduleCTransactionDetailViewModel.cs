using CommunityToolkit.Mvvm.ComponentModel;
using RenlaRa.Domain.Tax;

namespace RenlaRa.Desktop.ViewModels.Reports;

/// <summary>
/// Represents a single transaction detail for a line item drill-down.
/// Contains the original transaction metadata (payee, amount, category, date).
/// </summary>
public partial class ScheduleCTransactionDetailViewModel : ViewModelBase
{
    /// <summary>
    /// Each detail row carries the transaction id so a drill-down row can be traced back to its
    /// source transaction.
    /// </summary>
    [ObservableProperty]
    private System.Guid _transactionId;

    [ObservableProperty]
    private System.DateTime _date;

    [ObservableProperty]
    private string _payee = string.Empty;

    [ObservableProperty]
    private string _category = string.Empty;

    /// <summary>
    /// Amount is copied as given by the line item's transaction, without the display sign flip
    /// applied to the line total.
    /// </summary>
    [ObservableProperty]
    private decimal _amount;

    [ObservableProperty]
    private string _accountName = string.Empty;
}
