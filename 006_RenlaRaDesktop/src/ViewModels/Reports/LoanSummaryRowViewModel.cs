/*
 * Holds one loan's figures as observable properties for a row of the loan summary, plus a term
 * text derived from TermMonths.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace RenlaRa.Desktop.ViewModels.Reports;

public partial class LoanSummaryRowViewModel : ViewModelBase
{
    [ObservableProperty]
    private Guid _accountId;

    [ObservableProperty]
    private string _name = string.Empty;

    [ObservableProperty]
    private string _accountType = string.Empty;

    [ObservableProperty]
    private decimal _originalAmount;

    [ObservableProperty]
    private decimal _currentBalance;

    [ObservableProperty]
    private decimal _interestRate;

    [ObservableProperty]
    private string _interestType = "Fixed";

    [ObservableProperty]
    private decimal _paymentAmount;

    [ObservableProperty]
    private string _paymentFrequency = "Monthly";

    [ObservableProperty]
    private int _termMonths;

    [ObservableProperty]
    private int _remainingPayments;

    [ObservableProperty]
    private decimal _totalInterestEstimated;

    [ObservableProperty]
    private decimal _payoffProgress;

    [ObservableProperty]
    private DateOnly? _maturityDate;

    [ObservableProperty]
    private string? _lenderName;

    /// <summary>
    /// Recomputed from TermMonths on every read and raises no change notification of its own. Under
    /// 12 gives months only (5 → "5mo"); otherwise years and remaining months, e.g. 30 → "2yr 6mo"
    /// and 12 → "1yr 0mo".
    /// </summary>
    public string TermDisplay
    {
        get
        {
            if (TermMonths < 12)
                return $"{TermMonths}mo";
            var years = TermMonths / 12;
            var months = TermMonths % 12;
            return $"{years}yr {months}mo";
        }
    }
}
