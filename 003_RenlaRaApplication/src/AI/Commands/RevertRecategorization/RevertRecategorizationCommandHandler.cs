/*
 * Undoes a recategorization run by putting each affected transaction back to the category state
 * captured in that run's snapshots. Handle returns false, with a logged warning, when the run does
 * not exist or its CanRevert check fails. Otherwise it restores each snapshot's transaction, marks
 * the snapshot and then the run as reverted, and commits all of these tracked changes in one
 * SaveChangesAsync call at the end.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.AI.Commands.RevertRecategorization;

public class RevertRecategorizationCommandHandler : IRequestHandler<RevertRecategorizationCommand, bool>
{
    private readonly IRecategorizationRepository _recatRepository;
    private readonly ITransactionRepository _transactionRepository;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<RevertRecategorizationCommandHandler> _logger;

    public RevertRecategorizationCommandHandler(
        IRecategorizationRepository recatRepository,
        ITransactionRepository transactionRepository,
        IUnitOfWork unitOfWork,
        ILogger<RevertRecategorizationCommandHandler> logger)
    {
        _recatRepository = recatRepository;
        _transactionRepository = transactionRepository;
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    public async Task<bool> Handle(RevertRecategorizationCommand command, CancellationToken ct)
    {
        var run = await _recatRepository.GetByIdAsync(RecategorizationRunId.From(command.RunId), ct);
        if (run == null)
        {
            _logger.LogWarning("Recategorization run {RunId} not found for revert", command.RunId);
            return false;
        }

        if (!run.CanRevert)
        {
            _logger.LogWarning(
                "Recategorization run {RunId} cannot be reverted (already reverted or not completed)", command.RunId);
            return false;
        }

        // Snapshots hold each transaction's category id, source, method and confidence from before
        // the run, and they drive the restore.
        var snapshots = await _recatRepository.GetSnapshotsByRunAsync(run.Id, ct);
        var revertedCount = 0;

        foreach (var snapshot in snapshots)
        {
            var transaction = await _transactionRepository.GetByIdAsync(snapshot.TransactionId, ct);
            if (transaction == null)
            {
                _logger.LogWarning("Transaction {TxnId} not found during revert", snapshot.TransactionId.Value);
                // A missing transaction is skipped: its snapshot stays unmarked and it is left out
                // of revertedCount, but the run as a whole still goes on to be reverted.
                continue;
            }

            // A null previous category id means the transaction had no category before the run, so
            // it is uncategorized instead of recategorized.
            if (snapshot.PreviousCategoryId != null)
            {
                transaction.Categorize(
                    snapshot.PreviousCategoryId,
                    snapshot.PreviousCategorySource,
                    snapshot.PreviousCategoryMethod,
                    snapshot.PreviousConfidence);
            }
            else
            {
                transaction.Uncategorize(snapshot.PreviousCategorySource);
            }

            snapshot.MarkReverted();
            revertedCount++;
        }

        // The run is marked reverted after the loop even if some snapshots were skipped, so the
        // logged count can be lower than the number of snapshots.
        run.Revert();
        await _unitOfWork.SaveChangesAsync(ct);

        _logger.LogInformation(
            "Recategorization run {RunId} reverted: {Count} transactions restored", command.RunId, revertedCount);
        return true;
    }
}
