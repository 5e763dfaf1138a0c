/*
 * Marks one transaction as cleared within an in-progress reconciliation. It loads the transaction
 * and then the reconciliation, and throws InvalidOperationException if either is missing or the
 * reconciliation is not InProgress. A Pending transaction is switched to Cleared. The transaction
 * id is added to the reconciliation's list whatever the transaction's status. Both entities are
 * then handed to their repositories and committed through the unit of work in one SaveChangesAsync
 * call, with each step logged.
 */
using MediatR;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Reconciliation;
using RenlaRa.Domain.Transactions;
using Microsoft.Extensions.Logging;

namespace RenlaRa.Application.Reconciliation.Commands.MarkTransactionCleared;

public class MarkTransactionClearedCommandHandler : IRequestHandler<MarkTransactionClearedCommand>
{
    private readonly ITransactionRepository _transactionRepository;
    private readonly IReconciliationRepository _reconciliationRepository;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<MarkTransactionClearedCommandHandler> _logger;

    public MarkTransactionClearedCommandHandler(
        ITransactionRepository transactionRepository,
        IReconciliationRepository reconciliationRepository,
        IUnitOfWork unitOfWork,
        ILogger<MarkTransactionClearedCommandHandler> logger = null!)
    {
        _transactionRepository = transactionRepository;
        _reconciliationRepository = reconciliationRepository;
        _unitOfWork = unitOfWork;
        // The logger parameter defaults to null, so every log call in Handle uses the
        // null-conditional operator and is skipped when no logger is supplied.
        _logger = logger;
    }

    public async Task Handle(MarkTransactionClearedCommand command, CancellationToken cancellationToken)
    {
        _logger?.LogInformation("MarkTransactionCleared: Starting for Transaction={TxId}, Reconciliation={RecId}", 
            command.TransactionId, command.ReconciliationId);

        // The raw Guid is wrapped in the domain id type because the repository lookup takes a
        // TransactionId, not a Guid.
        var transactionId = TransactionId.From(command.TransactionId);
        var transaction = await _transactionRepository.GetByIdAsync(transactionId, cancellationToken);
        
        if (transaction == null)
        {
            _logger?.LogError("MarkTransactionCleared: Transaction {Id} not found", command.TransactionId);
            throw new InvalidOperationException($"Transaction {command.TransactionId} not found.");
        }

        _logger?.LogInformation("MarkTransactionCleared: Transaction found. Current Status={Status}", transaction.Status);

        var reconciliationId = ReconciliationId.From(command.ReconciliationId);
        var reconciliation = await _reconciliationRepository.GetByIdAsync(reconciliationId, cancellationToken);
        
        if (reconciliation == null)
        {
            _logger?.LogError("MarkTransactionCleared: Reconciliation {Id} not found", command.ReconciliationId);
            throw new InvalidOperationException($"Reconciliation {command.ReconciliationId} not found.");
        }

        _logger?.LogInformation("MarkTransactionCleared: Reconciliation found. Status={Status}, ReconciledCount={Count}", 
            reconciliation.Status, reconciliation.ReconciledTransactionIds.Count);

        // Any status other than InProgress throws here, before either entity is changed, so a
        // rejected request leaves both the transaction and the reconciliation untouched.
        if (reconciliation.Status != ReconciliationStatus.InProgress)
        {
            _logger?.LogError("MarkTransactionCleared: Reconciliation is not InProgress. Status={Status}", reconciliation.Status);
            throw new InvalidOperationException("Cannot modify a completed reconciliation.");
        }

        // Only a Pending transaction changes status; a Cleared or Reconciled one keeps its status
        // but still falls through to be added to the list below.
        if (transaction.Status == TransactionStatus.Pending)
        {
            _logger?.LogInformation("MarkTransactionCleared: Marking transaction as Cleared (was Pending)");
            transaction.Clear();
        }
        else
        {
            _logger?.LogInformation("MarkTransactionCleared: Transaction already {Status}, not changing status", transaction.Status);
        }

        _logger?.LogInformation("MarkTransactionCleared: Adding transaction to reconciliation's list");
        // The list is keyed by the plain Guid from the command, not by the TransactionId wrapper
        // used for the lookup.
        reconciliation.AddReconciledTransaction(command.TransactionId);

        _logger?.LogInformation("MarkTransactionCleared: Calling UpdateAsync for transaction and reconciliation");
        // Both updates are staged first and then written together by the single SaveChangesAsync
        // call below, so the cleared status and the list entry are saved in the same commit.
        await _transactionRepository.UpdateAsync(transaction, cancellationToken);
        await _reconciliationRepository.UpdateAsync(reconciliation, cancellationToken);
        
        _logger?.LogInformation("MarkTransactionCleared: Calling SaveChangesAsync");
        await _unitOfWork.SaveChangesAsync(cancellationToken);
        
        _logger?.LogInformation("MarkTransactionCleared: Completed successfully. Transaction now {Status}", transaction.Status);
    }
}
