using RenlaRa.Domain.Reconciliation.ValueObjects;

namespace RenlaRa.Application.Reconciliation.Services;

/// <summary>
/// Service for managing reconciliation session state and calculations.
/// </summary>
public interface IReconciliationSessionService
{
    /// <summary>
    /// Calculates the current balance for an in-progress reconciliation session.
    /// </summary>
    /// <param name="transactions">The transactions included in the reconciliation.</param>
    /// <param name="openingBalance">The statement beginning balance.</param>
    /// <param name="statementEndingBalance">The statement ending balance.</param>
    /// <param name="isLiabilityAccount">Whether the account is a liability (CC, loan).</param>
    /// <param name="currencyCode">The currency code.</param>
    /// <returns>The calculated reconciliation balance.</returns>
    ReconciliationBalance CalculateBalance(
        IEnumerable<ReconciliationTransactionData> transactions,
        decimal openingBalance,
        decimal statementEndingBalance,
        bool isLiabilityAccount = false,
        string currencyCode = "USD");

    /// <summary>
    /// Validates if a reconciliation can be completed.
    /// </summary>
    /// <param name="transactions">The transactions in the reconciliation.</param>
    /// <param name="openingBalance">The statement beginning balance.</param>
    /// <param name="statementEndingBalance">The statement ending balance.</param>
    /// <param name="isLiabilityAccount">Whether the account is a liability.</param>
    /// <param name="currencyCode">The currency code.</param>
    /// <returns>A validation result with any blocking issues.</returns>
    ReconciliationValidationResult ValidateCompletion(
        IEnumerable<ReconciliationTransactionData> transactions,
        decimal openingBalance,
        decimal statementEndingBalance,
        bool isLiabilityAccount = false,
        string currencyCode = "USD");

    /// <summary>
    /// Calculates the adjustment needed to balance the reconciliation.
    /// </summary>
    /// <param name="balance">The current reconciliation balance.</param>
    /// <returns>The adjustment suggestion, or null if balanced.</returns>
    AdjustmentSuggestion? SuggestAdjustment(ReconciliationBalance balance);

    /// <summary>
    /// Applies a transaction to the cleared balance.
    /// </summary>
    /// <param name="balance">The current balance.</param>
    /// <param name="amount">The transaction amount.</param>
    /// <returns>The updated balance.</returns>
    ReconciliationBalance ApplyTransaction(ReconciliationBalance balance, decimal amount);

    /// <summary>
    /// Removes a transaction from the cleared balance.
    /// </summary>
    /// <param name="balance">The current balance.</param>
    /// <param name="amount">The transaction amount.</param>
    /// <returns>The updated balance.</returns>
    ReconciliationBalance UnapplyTransaction(ReconciliationBalance balance, decimal amount);

    /// <summary>
    /// Gets the progress summary for the reconciliation.
    /// </summary>
    /// <param name="balance">The current balance.</param>
    /// <returns>A summary of reconciliation progress.</returns>
    ReconciliationProgress GetReconciliationProgress(ReconciliationBalance balance);
}
