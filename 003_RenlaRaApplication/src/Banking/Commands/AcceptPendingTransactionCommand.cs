using MediatR;
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Banking.Commands;

/// <summary>Accepts a pending transaction, creating a real ledger transaction.</summary>
/// <param name="PendingTransactionId">The pending transaction to accept.</param>
/// <param name="CategoryId">Category override.</param>
/// <param name="PayeeId">Payee/Counterparty override.</param>
/// <param name="Memo">Memo override.</param>
/// <param name="TransferAccountId">For transfer acceptance: the destination account.</param>
/// <param name="TransferMatchTransactionId">For transfer acceptance: an existing transaction to match with.</param>
public record AcceptPendingTransactionCommand(
    Guid PendingTransactionId,
    Guid? CategoryId = null,
    Guid? PayeeId = null,
    string? Memo = null,
    Guid? TransferAccountId = null,
    Guid? TransferMatchTransactionId = null) : ICommand<AcceptPendingTransactionResult>;

/// <summary>Result of accepting a pending transaction.</summary>
/// <param name="Success">True when the pending transaction was accepted.</param>
/// <param name="CreatedTransactionId">ID of the newly created transaction.</param>
/// <param name="ErrorMessage">Error description when Success is false.</param>
public record AcceptPendingTransactionResult(
    bool Success,
    Guid? CreatedTransactionId = null,
    string? ErrorMessage = null)
{
    /// <summary>
    /// Success is always true here, and the created ID is the only other value set, so callers can
    /// read CreatedTransactionId without a null check once Success holds.
    /// </summary>
    public static AcceptPendingTransactionResult Ok(Guid transactionId) => new(true, transactionId);
    /// <summary>
    /// The named argument skips CreatedTransactionId, leaving it null, so a failed result never
    /// carries a transaction ID alongside its error message.
    /// </summary>
    public static AcceptPendingTransactionResult Failed(string errorMessage) => new(false, ErrorMessage: errorMessage);
}
