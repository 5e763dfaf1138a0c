using RenlaRa.Application.Reconciliation.Services;

namespace RenlaRa.Application.Reconciliation.Coordinators;

/// <summary>
/// Coordinates reconciliation session operations.
/// </summary>
public interface IReconciliationSessionCoordinator
{
    /// <summary>
    /// Calculates the current reconciliation balance and progress.
    /// </summary>
    /// <param name="transactions">The transactions for the account.</param>
    /// <param name="openingBalance">The opening balance.</param>
    /// <param name="statementBalance">The statement ending balance.</param>
    /// <param name="isLiabilityAccount">Whether the account is a liability (credit card, loan).</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>The balance calculation result.</returns>
    Task<BalanceCalculationResult> CalculateBalanceAsync(
        IReadOnlyList<ReconciliationTransactionData> transactions,
        decimal openingBalance,
        decimal statementBalance,
        bool isLiabilityAccount = false,
        CancellationToken ct = default);

    /// <summary>
    /// Marks a transaction as cleared for reconciliation.
    /// </summary>
    /// <param name="transactionId">The transaction ID.</param>
    /// <param name="reconciliationId">The reconciliation session ID.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>True if the operation succeeded.</returns>
    Task<bool> MarkTransactionClearedAsync(
        Guid transactionId,
        Guid reconciliationId,
        CancellationToken ct = default);

    /// <summary>
    /// Marks a transaction as uncleared.
    /// </summary>
    /// <param name="transactionId">The transaction ID.</param>
    /// <param name="reconciliationId">The reconciliation session ID.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>True if the operation succeeded.</returns>
    Task<bool> UnmarkTransactionClearedAsync(
        Guid transactionId,
        Guid reconciliationId,
        CancellationToken ct = default);

    /// <summary>
    /// Completes the reconciliation if balanced.
    /// </summary>
    /// <param name="reconciliationId">The reconciliation session ID.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>The completion result.</returns>
    Task<ReconciliationCompletionResult> CompleteReconciliationAsync(
        Guid reconciliationId,
        CancellationToken ct = default);
}
