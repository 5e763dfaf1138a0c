namespace RenlaRa.Application.Reconciliation.Services;

/// <summary>
/// Service for matching loan payment statement transactions with register transactions
/// and suggesting interest adjustments to keep perpetual loans balanced.
/// </summary>
public interface ILoanReconciliationMatchingService
{
    /// <summary>
    /// Matches loan payment statement transactions with register transactions,
    /// identifies interest charges and escrow adjustments for categorization.
    /// </summary>
    LoanMatchingResult MatchLoanPayments(LoanPaymentMatchRequest request);

    /// <summary>
    /// Creates an interest adjustment transaction to keep a loan in balance.
    /// For perpetual loans, this means deleting negative amortization (principal increase)
    /// and recording the interest charge.
    /// </summary>
    Task<LoanInterestAdjustmentResult> AdjustInterestAsync(
        LoanInterestAdjustmentRequest request,
        CancellationToken ct = default);
}
