using CommunityToolkit.Mvvm.ComponentModel;

namespace RenlaRa.Desktop.ViewModels.Reports;

/// <summary>
/// View model for a transaction shown in the P&L drill-down detail panel.
/// </summary>
public partial class PLTransactionDetailViewModel : ViewModelBase
{
    /// <summary>
    /// Plain observable fields for one drill-down row, filled by object initializer from a report
    /// line's transaction.
    /// </summary>
    [ObservableProperty]
    private Guid _transactionId;

    [ObservableProperty]
    private DateTime _date;

    [ObservableProperty]
    private string _payee = string.Empty;

    [ObservableProperty]
    private string _category = string.Empty;

    [ObservableProperty]
    private decimal _amount;

    [ObservableProperty]
    private string _accountName = string.Empty;
}
