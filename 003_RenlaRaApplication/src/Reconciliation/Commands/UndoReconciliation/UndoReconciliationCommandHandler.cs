/*
 * Reverses a completed reconciliation. Each transaction listed on it that is still Reconciled is
 * unreconciled and updated, and then the reconciliation record itself is deleted. A single
 * SaveChangesAsync commits the transaction changes and the deletion together.
 */
using MediatR;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Reconciliation;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Reconciliation.Commands.UndoReconciliation;

public class UndoReconciliationCommandHandler : IRequestHandler<UndoReconciliationCommand>
{
    private readonly IReconciliationRepository _reconciliationRepository;
    private readonly ITransactionRepository _transactionRepository;
    private readonly IUnitOfWork _unitOfWork;

    public UndoReconciliationCommandHandler(
        IReconciliationRepository reconciliationRepository,
        ITransactionRepository transactionRepository,
        IUnitOfWork unitOfWork)
    {
        _reconciliationRepository = reconciliationRepository;
        _transactionRepository = transactionRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task Handle(UndoReconciliationCommand command, CancellationToken cancellationToken)
    {
        var reconciliationId = ReconciliationId.From(command.ReconciliationId);
        var reconciliation = await _reconciliationRepository.GetByIdAsync(reconciliationId, cancellationToken);
        if (reconciliation == null)
            throw new InvalidOperationException($"Reconciliation {command.ReconciliationId} not found.");

        // Only Completed reconciliations pass; an InProgress one throws here, before any
        // transaction is touched.
        if (reconciliation.Status != ReconciliationStatus.Completed)
            throw new InvalidOperationException("Only completed reconciliations can be undone.");

        // Ids whose transaction is missing, or whose status is no longer Reconciled, are skipped
        // without error, so the undo still goes ahead when some listed transactions have changed
        // or gone.
        foreach (var txIdGuid in reconciliation.ReconciledTransactionIds)
        {
            var transaction = await _transactionRepository.GetByIdAsync(TransactionId.From(txIdGuid), cancellationToken);
            if (transaction != null && transaction.Status == TransactionStatus.Reconciled)
            {
                transaction.Unreconcile();
                await _transactionRepository.UpdateAsync(transaction, cancellationToken);
            }
        }

        // Delete the reconciliation record
        await _reconciliationRepository.DeleteAsync(reconciliation, cancellationToken);
        
        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
