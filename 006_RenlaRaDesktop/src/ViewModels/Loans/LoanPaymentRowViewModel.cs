using CommunityToolkit.Mvvm.ComponentModel;

namespace RenlaRa.Desktop.ViewModels.Loans;

/// <summary>
/// One row in the payment-history transaction table.
/// </summary>
public partial class LoanPaymentRowViewModel : ViewModelBase
{
    [ObservableProperty] private DateOnly _date;
    [ObservableProperty] private string _description = string.Empty;
    /// <summary>
    /// Holds the amount as given; this row applies no sign or formatting.
    /// </summary>
    [ObservableProperty] private decimal _amount;
    [ObservableProperty] private string? _accountName;
}
