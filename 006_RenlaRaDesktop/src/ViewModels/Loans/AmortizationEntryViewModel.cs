/*
 * Holds one row of an amortization schedule as observable properties generated by the toolkit's
 * ObservableProperty attribute, so bound views refresh whenever a value changes.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace RenlaRa.Desktop.ViewModels.Loans;

/// <summary>
/// Represents one row in the amortization schedule table.
/// </summary>
public partial class AmortizationEntryViewModel : ViewModelBase
{
    [ObservableProperty] private int _paymentNumber;
    [ObservableProperty] private DateOnly _date;
    [ObservableProperty] private decimal _beginningBalance;
    [ObservableProperty] private decimal _scheduledPayment;
    [ObservableProperty] private decimal _extraPaymentAmount;
    [ObservableProperty] private decimal _totalPayment;
    [ObservableProperty] private decimal _principal;
    [ObservableProperty] private decimal _interest;
    [ObservableProperty] private decimal _endingBalance;
    [ObservableProperty] private decimal _cumulativeInterest;
    [ObservableProperty] private bool _isPaid;
    [ObservableProperty] private bool _isFuture;
    /// <summary>
    /// ActualPayment and TransactionId are nullable, so a row can exist without a recorded payment
    /// amount or a linked transaction id.
    /// </summary>
    [ObservableProperty] private decimal? _actualPayment;
    [ObservableProperty] private Guid? _transactionId;
}
