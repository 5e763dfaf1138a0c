/*
 * Builds a read-only summary of the mortgage wizard's collected state. The constructor copies
 * values, formats the loan and payment text, then fills the closing-cost lines and the action
 * items from the same MortgageWizardState. The order matters because BuildActionItems reads
 * HasClosingCosts, ClosingCostCount and ClosingDateDisplay, which are set earlier. SaveStateAsync
 * has nothing to persist.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using RenlaRa.Desktop.ViewModels.Setup;

namespace RenlaRa.Desktop.ViewModels.Loans.WizardSteps;

/// <summary>
/// Summary of the mortgage setup before completion.
/// </summary>
public partial class ReviewStepViewModel : ViewModelBase, IWizardStep
{
    [ObservableProperty] private decimal _totalFinanced;

    [ObservableProperty] private bool _hasClosingCosts;
    [ObservableProperty] private bool _willAutoReconcile;
    [ObservableProperty] private int _closingCostCount;
    [ObservableProperty] private string? _closingDateDisplay;
    [ObservableProperty] private bool _hasPriorServicerPayment;
    [ObservableProperty] private string? _priorServicerSummary;

    [ObservableProperty] private string _accountName = string.Empty;
    [ObservableProperty] private string _loanSummary = string.Empty;
    [ObservableProperty] private string _paymentSummary = string.Empty;
    public ObservableCollection<ReviewLineItem> ClosingCostLines { get; } = [];
    public ObservableCollection<string> ActionItems { get; } = [];

    public ReviewStepViewModel(MortgageWizardState state)
    {
        AccountName = state.AccountName;
        TotalFinanced = state.TotalFinanced;
        // A missing closing date leaves this null, and the action-item text later interpolates it
        // as empty.
        ClosingDateDisplay = state.ClosingDate?.ToString("MMM d, yyyy");

        // Build summaries
        var years = state.TermMonths / 12;
        // Integer division drops leftover months: 360 gives 30 years, while 90 shows as 7 years.
        LoanSummary = $"${state.LoanAmount:N2} at {state.InterestRate:N2}% {state.InterestType}, {years} years";

        // The payment summary is built only when MonthlyPayment has a value; otherwise it stays
        // empty even if escrow or PMI are set. For example, 1500 with escrow 300 gives
        // "$1,500.00/month + $300.00 escrow".
        if (state.MonthlyPayment.HasValue)
        {
            PaymentSummary = $"${state.MonthlyPayment.Value:N2}/month";
            if (state.EscrowAmount.HasValue)
                PaymentSummary += $" + ${state.EscrowAmount.Value:N2} escrow";
            // PMI is appended only when both the HasPmi flag and an amount are present.
            if (state.HasPmi && state.PmiAmount.HasValue)
                PaymentSummary += $" + ${state.PmiAmount.Value:N2} PMI";
        }

        // Build closing cost lines
        BuildClosingCostLines(state);

        // Build action items
        BuildActionItems(state);
    }

    private void BuildClosingCostLines(MortgageWizardState state)
    {
        // In Itemize mode each nonzero component becomes a line and negatives are kept. Modes
        // other than these two add only the statement adjustment below.
        if (state.CostMode == ClosingCostMode.Itemize)
        {
            if (state.OriginationFee != 0)
                ClosingCostLines.Add(new ReviewLineItem("Origination Fee", state.OriginationFee));
            if (state.PrepaidInterest != 0)
                ClosingCostLines.Add(new ReviewLineItem("Prepaid Interest", state.PrepaidInterest));
            if (state.InitialEscrow != 0)
                ClosingCostLines.Add(new ReviewLineItem("Initial Escrow Deposit", state.InitialEscrow));
            if (state.TitleInsurance != 0)
                ClosingCostLines.Add(new ReviewLineItem("Title Insurance", state.TitleInsurance));
            if (state.OtherFees != 0)
                ClosingCostLines.Add(new ReviewLineItem("Other Closing Fees", state.OtherFees));
        }
        else if (state.CostMode == ClosingCostMode.SingleAdjustment)
        {
            if (state.SingleAdjustment != 0)
                ClosingCostLines.Add(new ReviewLineItem("Closing Costs Adjustment", state.SingleAdjustment));
        }

        // The statement adjustment counts as a closing cost only when it is not a prior-servicer
        // payment; in that case BuildActionItems reports the same value as a payment instead.
        if (state.AdjustToMatchStatement && state.StatementAdjustment != 0 && !state.IsPriorServicerPayment)
        {
            ClosingCostLines.Add(new ReviewLineItem("Statement Balance Adjustment", state.StatementAdjustment));
        }

        // The line count drives both the flag and the number shown in the action items.
        HasClosingCosts = ClosingCostLines.Count > 0;
        ClosingCostCount = ClosingCostLines.Count;
    }

    private void BuildActionItems(MortgageWizardState state)
    {
        if (state.IsNewAccount)
            ActionItems.Add("Create mortgage account with loan details");
        else
            ActionItems.Add("Update existing mortgage account details");

        // With 3 lines this reads "Create 3 closing cost transaction(s) (dated …)" using the
        // formatted closing date.
        if (HasClosingCosts)
            ActionItems.Add($"Create {ClosingCostCount} closing cost transaction(s) (dated {ClosingDateDisplay})");

        // Reuses StatementAdjustment as the principal; Math.Abs makes -12345.67 display as
        // $12,345.67.
        if (state.IsPriorServicerPayment && state.StatementAdjustment != 0)
        {
            HasPriorServicerPayment = true;
            var servicerName = state.PriorServicerName ?? "Prior Servicer";
            var paymentDate = state.PriorPaymentDate?.ToString("MMM d, yyyy") ?? "unknown date";
            var paymentAmount = Math.Abs(state.StatementAdjustment);
            PriorServicerSummary = $"{servicerName} payment on {paymentDate} (principal: ${paymentAmount:N2})";
            ActionItems.Add($"Create prior servicer payment with interest/escrow splits ({servicerName})");
        }

        // Auto-reconcile is flagged only when a statement exists and its unpaid balance has a
        // value.
        if (state.HasStatement && state.StatementUPB.HasValue)
        {
            WillAutoReconcile = true;
            ActionItems.Add("Auto-reconcile first statement");
        }
    }

    /// <summary>
    /// This step only displays state, so saving completes immediately.
    /// </summary>
    public Task SaveStateAsync()
    {
        return Task.CompletedTask;
    }
}

/// <summary>
/// One closing-cost row: a label and a signed amount copied from the wizard state.
/// </summary>
public record ReviewLineItem(string Description, decimal Amount);
