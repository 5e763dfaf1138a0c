/*
 * Holds the data a loan payment history report displays: a selectable loan account, plus rows for
 * payments, escrow periods and yearly totals. The row classes are partial so the toolkit's source
 * generator can turn each [ObservableProperty] field into a public property that raises change
 * notifications. The account item instead has init-only properties that are fixed once the item is
 * created.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace RenlaRa.Desktop.ViewModels.Reports;

/// <summary>A loan account with its name and type.</summary>
public class LoanAccountItem : ViewModelBase
{
    public Guid   AccountId   { get; init; }
    public string Name        { get; init; } = string.Empty;
    public string AccountType { get; init; } = string.Empty;
    /// <summary>
    /// Returning Name means a list or combo box that shows items by their string form displays the
    /// account name.
    /// </summary>
    public override string ToString() => Name;
}

/// <summary>One row in the loan payment history table.</summary>
public partial class LoanPaymentRowViewModel : ViewModelBase
{
    [ObservableProperty] private DateOnly _date;
    [ObservableProperty] private string   _description = string.Empty;
    [ObservableProperty] private decimal  _totalAmount;
    [ObservableProperty] private decimal  _principalPortion;
    [ObservableProperty] private decimal  _interestPortion;
    [ObservableProperty] private decimal  _escrowPortion;
    [ObservableProperty] private decimal  _runningBalance;
}

/// <summary>One row in the escrow history table.</summary>
public partial class EscrowPeriodRowViewModel : ViewModelBase
{
    [ObservableProperty] private DateOnly  _effectiveDate;
    [ObservableProperty] private decimal   _interestRate;
    [ObservableProperty] private decimal   _monthlyEscrow;
    /// <summary>
    /// Term and balance are nullable, so a row can leave either value empty.
    /// </summary>
    [ObservableProperty] private int?      _termMonths;
    [ObservableProperty] private decimal?  _balance;
}

/// <summary>One row in the annual summary table.</summary>
public partial class LoanAnnualRowViewModel : ViewModelBase
{
    [ObservableProperty] private int     _year;
    [ObservableProperty] private decimal _totalInterestPaid;
    [ObservableProperty] private decimal _totalPrincipalPaid;
    [ObservableProperty] private decimal _totalEscrowPaid;
    [ObservableProperty] private decimal _totalPayments;
    [ObservableProperty] private int     _paymentCount;
    [ObservableProperty] private decimal _endingBalance;
}
