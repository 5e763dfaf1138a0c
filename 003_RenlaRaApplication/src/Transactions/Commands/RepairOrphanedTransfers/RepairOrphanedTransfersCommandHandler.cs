/*
 * Repairs a caller-supplied list of transactions by clearing transfer links or transfer codes.
 * Each id is loaded on its own, and ids that match no transaction are skipped without error. A
 * transaction with a partner id is unlinked. One with no partner id but a Transfer code has that
 * code normalized instead. Changes are counted, and a single unit-of-work save runs at the end,
 * only when something changed.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Transactions.Commands.RepairOrphanedTransfers;

/// <summary>
/// Ids arrive as raw GUIDs and are wrapped with TransactionId.From one at a time inside the
/// handler.
/// </summary>
public record RepairOrphanedTransfersCommand(IReadOnlyList<Guid> TransactionIds) : ICommand<int>;

public class RepairOrphanedTransfersCommandHandler : IRequestHandler<RepairOrphanedTransfersCommand, int>
{
    private readonly ITransactionRepository _transactionRepository;
    private readonly IUnitOfWork _unitOfWork;

    public RepairOrphanedTransfersCommandHandler(
        ITransactionRepository transactionRepository,
        IUnitOfWork unitOfWork)
    {
        _transactionRepository = transactionRepository;
        _unitOfWork = unitOfWork;
    }

    /// <summary>
    /// Returns how many transactions were changed; at most one change is counted per id, so the
    /// result never exceeds the list length.
    /// </summary>
    public async Task<int> Handle(RepairOrphanedTransfersCommand command, CancellationToken cancellationToken)
    {
        var repairedCount = 0;

        foreach (var id in command.TransactionIds)
        {
            var transactionId = TransactionId.From(id);
            var transaction = await _transactionRepository.GetByIdAsync(transactionId, cancellationToken);

            if (transaction is not null)
            {
                // If it has a partner ID, unlink it.
                // If it doesn't have a partner ID but has transfer code, normalize it to Normal.
                if (transaction.TransferPairId is not null)
                {
                    transaction.UnlinkTransfer();
                    repairedCount++;
                }
                else if (transaction.TransactionCode == Domain.Transactions.TransactionCode.Transfer)
                {
                    transaction.NormalizeOrphanedTransferCode();
                    repairedCount++;
                }
            }
        }

        // Skipping the save when nothing changed means an empty list, or ids that are all unknown
        // or already normal, issue no write.
        if (repairedCount > 0)
        {
            await _unitOfWork.SaveChangesAsync(cancellationToken);
        }

        return repairedCount;
    }
}
