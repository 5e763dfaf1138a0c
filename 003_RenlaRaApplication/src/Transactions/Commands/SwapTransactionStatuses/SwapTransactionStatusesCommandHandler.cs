/*
 * Swaps the statuses of two transactions in one account, and only when one is Reconciled and the
 * other is Cleared or Pending. Both transactions are loaded first. Checks then run in a fixed
 * order: both exist, same account, different statuses, allowed pair. Each failed check returns a
 * result with Success false and a message rather than throwing. On success, ForceSetStatus writes
 * each transaction's old status onto the other, and a single save persists both.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Transactions.Commands.SwapTransactionStatuses;

public record SwapTransactionStatusesCommand(Guid TransactionAId, Guid TransactionBId) : ICommand<SwapTransactionStatusesResult>;

/// <summary>
/// In this handler, Success false always comes with an ErrorMessage, and Success true leaves it
/// null.
/// </summary>
public record SwapTransactionStatusesResult(bool Success, string? ErrorMessage = null);

public class SwapTransactionStatusesCommandHandler : IRequestHandler<SwapTransactionStatusesCommand, SwapTransactionStatusesResult>
{
    private readonly ITransactionRepository _transactionRepository;
    private readonly IUnitOfWork _unitOfWork;

    public SwapTransactionStatusesCommandHandler(
        ITransactionRepository transactionRepository,
        IUnitOfWork unitOfWork)
    {
        _transactionRepository = transactionRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task<SwapTransactionStatusesResult> Handle(
        SwapTransactionStatusesCommand command,
        CancellationToken cancellationToken)
    {
        var txA = await _transactionRepository.GetByIdAsync(TransactionId.From(command.TransactionAId), cancellationToken);
        var txB = await _transactionRepository.GetByIdAsync(TransactionId.From(command.TransactionBId), cancellationToken);

        if (txA is null || txB is null)
        {
            return new SwapTransactionStatusesResult(false, "One or both transactions not found.");
        }

        if (txA.AccountId != txB.AccountId)
        {
            return new SwapTransactionStatusesResult(false, "Transactions must belong to the same account.");
        }

        var statusA = txA.Status;
        var statusB = txB.Status;

        // Equal statuses would also fail the pair check below; testing them first gives the caller
        // a more specific message.
        if (statusA == statusB)
        {
            return new SwapTransactionStatusesResult(false, "Both transactions have the same status. Nothing to swap.");
        }

        // Example: A Reconciled and B Pending is valid, giving A Pending and B Reconciled. A
        // Cleared and B Pending fails, because neither side is Reconciled.
        bool isValidPair = (statusA == TransactionStatus.Reconciled && (statusB == TransactionStatus.Cleared || statusB == TransactionStatus.Pending)) ||
                           (statusB == TransactionStatus.Reconciled && (statusA == TransactionStatus.Cleared || statusA == TransactionStatus.Pending));

        if (!isValidPair)
        {
            return new SwapTransactionStatusesResult(false, "One transaction must be Reconciled and the other Cleared or Pending.");
        }

        // Perform the swap
        txA.ForceSetStatus(statusB);
        // Both statuses were captured before the first set, so B receives A's original status
        // rather than the value just written to A.
        txB.ForceSetStatus(statusA);

        // Both changes go through one save call, so they are persisted together.
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        return new SwapTransactionStatusesResult(true);
    }
}
