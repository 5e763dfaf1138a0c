/*
 * Takes one transaction back out of an in-progress reconciliation. It loads the transaction and
 * the reconciliation, and throws InvalidOperationException if either is missing or the
 * reconciliation is not InProgress. A Cleared transaction is switched back through Unclear, the id
 * is removed from the reconciliation's list, and the changes are committed with SaveChangesAsync.
 */
using MediatR;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Reconciliation;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Reconciliation.Commands.UnmarkTransactionCleared;

public class UnmarkTransactionClearedCommandHandler : IRequestHandler<UnmarkTransactionClearedCommand>
{
    private readonly ITransactionRepository _transactionRepository;
    private readonly IReconciliationRepository _reconciliationRepository;
    private readonly IUnitOfWork _unitOfWork;

    public UnmarkTransactionClearedCommandHandler(
        ITransactionRepository transactionRepository,
        IReconciliationRepository reconciliationRepository,
        IUnitOfWork unitOfWork)
    {
        _transactionRepository = transactionRepository;
        _reconciliationRepository = reconciliationRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task Handle(UnmarkTransactionClearedCommand command, CancellationToken cancellationToken)
    {
        var transactionId = TransactionId.From(command.TransactionId);
        var transaction = await _transactionRepository.GetByIdAsync(transactionId, cancellationToken);

        if (transaction == null)
            throw new InvalidOperationException($"Transaction {command.TransactionId} not found.");

        var reconciliationId = ReconciliationId.From(command.ReconciliationId);
        var reconciliation = await _reconciliationRepository.GetByIdAsync(reconciliationId, cancellationToken);
        if (reconciliation == null)
            throw new InvalidOperationException($"Reconciliation {command.ReconciliationId} not found.");

        // This status guard runs before any change, so a request against a non-InProgress
        // reconciliation leaves the transaction's status and the list as they were.
        if (reconciliation.Status != ReconciliationStatus.InProgress)
            throw new InvalidOperationException("Cannot modify a completed reconciliation.");

        // Only a Cleared transaction reverts; a Pending or Reconciled one keeps its status.
        if (transaction.Status == TransactionStatus.Cleared)
        {
            transaction.Unclear();
        }

        // The id is removed from the list whatever the transaction's status, using the plain Guid
        // from the command.
        reconciliation.RemoveReconciledTransaction(command.TransactionId);

        await _transactionRepository.UpdateAsync(transaction, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
