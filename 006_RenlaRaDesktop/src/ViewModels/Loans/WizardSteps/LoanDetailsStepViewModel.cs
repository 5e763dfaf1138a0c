/*
 * Backs one mortgage wizard step: the constructor copies the shared MortgageWizardState into
 * bindable properties, edits to price, down payment, loan amount, rate or term recompute the loan
 * amount and monthly payment, and SaveStateAsync writes everything back to the same state object.
 * The _suppressAutoCalc flag stops the change hooks from recalculating while values are being
 * loaded or set internally.
 */
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using RenlaRa.Desktop.ViewModels.Setup;
using RenlaRa.Domain.Accounts.Services;

namespace RenlaRa.Desktop.ViewModels.Loans.WizardSteps;

/// <summary>
/// Mortgage wizard step that collects the foundational loan data (account,
/// property, financial terms, origination, and mortgage-specific fields).
/// </summary>
public partial class LoanDetailsStepViewModel : ViewModelBase, IWizardStep
{
    private readonly MortgageWizardState _state;
    private bool _suppressAutoCalc;

    public LoanDetailsStepViewModel(MortgageWizardState state)
    {
        _state = state;
        // Set during hydration so the loaded LoanAmount and MonthlyPayment are kept as stored
        // rather than recomputed by the change hooks.
        _suppressAutoCalc = true;

        // Hydrate from shared state
        AccountName = state.AccountName;
        PropertyAddress = state.PropertyAddress;
        PurchasePrice = state.PurchasePrice ?? 0;
        DownPayment = state.DownPayment ?? 0;
        LoanAmount = state.LoanAmount;
        LenderName = state.LenderName;
        LoanNumber = state.LoanNumber;
        InterestRate = state.InterestRate;
        InterestType = state.InterestType;
        // A stored term of 360 months gives 30 years; a non-positive term falls back to 30.
        TermYears = state.TermMonths > 0 ? state.TermMonths / 12 : 30;
        MonthlyPayment = state.MonthlyPayment ?? 0;
        ClosingDate = state.ClosingDate;
        FirstPaymentDate = state.FirstPaymentDate;
        HasPmi = state.HasPmi;
        PmiAmount = state.PmiAmount ?? 0;
        EscrowAmount = state.EscrowAmount ?? 0;

        _suppressAutoCalc = false;
    }

    [ObservableProperty]
    private string _accountName = string.Empty;

    [ObservableProperty]
    private string? _propertyAddress;

    [ObservableProperty]
    private decimal _purchasePrice;

    [ObservableProperty]
    private decimal _downPayment;

    [ObservableProperty]
    private decimal _loanAmount;

    [ObservableProperty]
    private string? _lenderName;

    [ObservableProperty]
    private string? _loanNumber;

    [ObservableProperty]
    private decimal _interestRate;

    [ObservableProperty]
    private string _interestType = "Fixed";

    [ObservableProperty]
    private decimal _termYears = 30;

    [ObservableProperty]
    private decimal _monthlyPayment;

    [ObservableProperty]
    private System.DateTime? _closingDate;

    [ObservableProperty]
    private System.DateTime? _firstPaymentDate;

    [ObservableProperty]
    private bool _hasPmi;

    [ObservableProperty]
    private decimal _pmiAmount;

    [ObservableProperty]
    private decimal _escrowAmount;

    private void RecalcLoanAmount()
    {
        // Example: price 400000 and down payment 80000 give a loan amount of 320000. With a zero
        // price or a negative down payment, LoanAmount keeps its previous value.
        if (PurchasePrice > 0 && DownPayment >= 0)
        {
            // Suppressed so OnLoanAmountChanged does not also recalculate; the payment is
            // recomputed once, explicitly, right after.
            _suppressAutoCalc = true;
            LoanAmount = PurchasePrice - DownPayment;
            _suppressAutoCalc = false;
            RecalcMonthlyPayment();
        }
    }

    private void RecalcMonthlyPayment()
    {
        // The decimal term is truncated, so 15.5 years is treated as 15 years (180 months).
        var termYears = (int)TermYears;
        // If the loan amount, rate or term is not positive, MonthlyPayment keeps its previous
        // value.
        if (LoanAmount > 0 && InterestRate > 0 && termYears > 0)
        {
            var termMonths = termYears * 12;
            var payment = LoanAmortizationCalculator.CalculateMonthlyPayment(
                LoanAmount, InterestRate, termMonths);
            MonthlyPayment = payment;
        }
    }

    partial void OnPurchasePriceChanged(decimal value)
    {
        if (!_suppressAutoCalc) RecalcLoanAmount();
    }

    partial void OnDownPaymentChanged(decimal value)
    {
        if (!_suppressAutoCalc) RecalcLoanAmount();
    }

    partial void OnLoanAmountChanged(decimal value)
    {
        if (!_suppressAutoCalc) RecalcMonthlyPayment();
    }

    partial void OnInterestRateChanged(decimal value)
    {
        if (!_suppressAutoCalc) RecalcMonthlyPayment();
    }

    partial void OnTermYearsChanged(decimal value)
    {
        if (!_suppressAutoCalc) RecalcMonthlyPayment();
    }

    public Task SaveStateAsync()
    {
        _state.AccountName = AccountName;
        _state.PropertyAddress = PropertyAddress;
        // Zero is saved as null for these optional amounts, while LoanAmount and InterestRate are
        // saved as-is even when zero.
        _state.PurchasePrice = PurchasePrice != 0 ? PurchasePrice : null;
        _state.DownPayment = DownPayment != 0 ? DownPayment : null;
        _state.LoanAmount = LoanAmount;
        _state.LenderName = LenderName;
        _state.LoanNumber = LoanNumber;
        _state.InterestRate = InterestRate;
        _state.InterestType = InterestType;
        // The cast applies before the multiplication, so 15.5 years is saved as 180 months.
        _state.TermMonths = (int)TermYears * 12;
        _state.MonthlyPayment = MonthlyPayment != 0 ? MonthlyPayment : null;
        _state.ClosingDate = ClosingDate;
        _state.FirstPaymentDate = FirstPaymentDate;
        _state.HasPmi = HasPmi;
        _state.PmiAmount = PmiAmount != 0 ? PmiAmount : null;
        _state.EscrowAmount = EscrowAmount != 0 ? EscrowAmount : null;
        return Task.CompletedTask;
    }
}
