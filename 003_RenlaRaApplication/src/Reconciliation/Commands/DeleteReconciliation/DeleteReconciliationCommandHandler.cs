/*
 * Deletes a reconciliation that is not yet completed. It first resets each of its transactions:
 * Cleared ones are uncleared and Reconciled ones are unreconciled. It then deletes the
 * reconciliation and saves through the unit of work. A missing reconciliation, or one already
 * Completed, throws before anything changes.
 */
using MediatR;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Reconciliation;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Reconciliation.Commands.DeleteReconciliation;

public class DeleteReconciliationCommandHandler : IRequestHandler<DeleteReconciliationCommand>
{
    private readonly IReconciliationRepository _reconciliationRepository;
    private readonly ITransactionRepository _transactionRepository;
    private readonly IUnitOfWork _unitOfWork;

    public DeleteReconciliationCommandHandler(
        IReconciliationRepository reconciliationRepository,
        ITransactionRepository transactionRepository,
        IUnitOfWork unitOfWork)
    {
        _reconciliationRepository = reconciliationRepository;
        _transactionRepository = transactionRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task Handle(
        DeleteReconciliationCommand command,
        CancellationToken cancellationToken)
    {
        var id = ReconciliationId.From(command.ReconciliationId);
        var reconciliation = await _reconciliationRepository.GetByIdAsync(id, cancellationToken);

        if (reconciliation == null)
        {
            throw new InvalidOperationException($"Reconciliation {command.ReconciliationId} not found.");
        }

        // Only allow deletion if not completed yet
        if (reconciliation.Status == ReconciliationStatus.Completed)
        {
            throw new InvalidOperationException(
                "Cannot delete a completed reconciliation. Use Undo instead.");
        }

        // Reset the transactions of this reconciliation
        foreach (var transactionId in reconciliation.ReconciledTransactionIds)
        {
            var transaction = await _transactionRepository.GetByIdAsync(
                TransactionId.From(transactionId),
                cancellationToken);

            // Ids whose transaction no longer exists are skipped silently, and transactions in any
            // other status are left as they are.
            if (transaction != null)
            {
                if (transaction.Status == TransactionStatus.Cleared)
                {
                    transaction.Unclear();
                }
                else if (transaction.Status == TransactionStatus.Reconciled)
                {
                    transaction.Unreconcile();
                }
            }
        }

        // The delete comes after the transaction resets, and SaveChangesAsync is called once at
        // the end to commit both steps.
        await _reconciliationRepository.DeleteAsync(reconciliation, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
