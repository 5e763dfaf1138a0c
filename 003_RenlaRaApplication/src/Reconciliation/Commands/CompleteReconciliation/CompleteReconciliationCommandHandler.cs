/*
 * Completes an in-progress reconciliation. It loads the reconciliation, walks its transaction ids
 * and marks each Cleared transaction as Reconciled. Any transaction that is not Cleared blocks
 * completion with an exception listing it. Otherwise it applies the notes, completes the
 * reconciliation and saves through the unit of work. Afterwards it re-reads up to three
 * transactions only to log their status. Missing reconciliations and reconciliations that are not
 * in progress fail before any transaction is touched.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Reconciliation;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Reconciliation.Commands.CompleteReconciliation;

public class CompleteReconciliationCommandHandler : IRequestHandler<CompleteReconciliationCommand>
{
    private readonly IReconciliationRepository _reconciliationRepository;
    private readonly ITransactionRepository _transactionRepository;
    private readonly IUnitOfWork _unitOfWork;
    /// <summary>
    /// The logger is optional; every log call uses ?. so the handler also works when none is
    /// injected.
    /// </summary>
    private readonly ILogger<CompleteReconciliationCommandHandler>? _logger;

    public CompleteReconciliationCommandHandler(
        IReconciliationRepository reconciliationRepository,
        ITransactionRepository transactionRepository,
        IUnitOfWork unitOfWork,
        ILogger<CompleteReconciliationCommandHandler>? logger = null)
    {
        _reconciliationRepository = reconciliationRepository;
        _transactionRepository = transactionRepository;
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    public async Task Handle(
        CompleteReconciliationCommand command,
        CancellationToken cancellationToken)
    {
        _logger?.LogInformation("CompleteReconciliation: Starting for ReconciliationId={Id}", command.ReconciliationId);

        var id = ReconciliationId.From(command.ReconciliationId);
        var reconciliation = await _reconciliationRepository.GetByIdAsync(id, cancellationToken);

        if (reconciliation == null)
        {
            _logger?.LogError("CompleteReconciliation: Reconciliation {Id} not found", command.ReconciliationId);
            throw new InvalidOperationException($"Reconciliation {command.ReconciliationId} not found.");
        }

        _logger?.LogInformation("CompleteReconciliation: Found reconciliation. Status={Status}, ReconciledTransactionIds.Count={Count}",
            reconciliation.Status, reconciliation.ReconciledTransactionIds.Count);

        // Only InProgress reconciliations may be completed; any other status throws before
        // transactions are read.
        if (reconciliation.Status != ReconciliationStatus.InProgress)
        {
            _logger?.LogError("CompleteReconciliation: Status is not InProgress. Status={Status}", reconciliation.Status);
            throw new InvalidOperationException("Only in-progress reconciliations can be completed.");
        }

        _logger?.LogInformation("CompleteReconciliation: Processing {Count} transactions in ReconciledTransactionIds",
            reconciliation.ReconciledTransactionIds.Count);

        // Mark all reconciled transactions
        int reconciledCount = 0;
        int skippedCount = 0;
        var unclearedPayees = new List<string>();
        // Each id is fetched on its own, so the number of repository calls grows with the number
        // of transactions.
        foreach (var transactionId in reconciliation.ReconciledTransactionIds)
        {
            var transaction = await _transactionRepository.GetByIdAsync(
                TransactionId.From(transactionId),
                cancellationToken);

            // A transaction id that no longer resolves is only counted as skipped; it does not
            // block completion.
            if (transaction == null)
            {
                _logger?.LogWarning("CompleteReconciliation: Transaction {Id} not found - skipping", transactionId);
                skippedCount++;
                continue;
            }

            _logger?.LogInformation("CompleteReconciliation: Transaction {Id} has Status={Status}", transactionId, transaction.Status);

            // Only Cleared transactions move to Reconciled; any other status is recorded for the
            // error message below.
            if (transaction.Status == TransactionStatus.Cleared)
            {
                _logger?.LogInformation("CompleteReconciliation: Marking transaction {Id} as Reconciled", transactionId);
                transaction.Reconcile();
                // UpdateAsync runs per transaction here, but nothing is committed until
                // SaveChangesAsync further down.
                await _transactionRepository.UpdateAsync(transaction, cancellationToken);
                reconciledCount++;
            }
            else
            {
                _logger?.LogWarning("CompleteReconciliation: Transaction {Id} is {Status}, not Cleared - cannot reconcile", transactionId, transaction.Status);
                unclearedPayees.Add($"{transaction.PayeeDisplayName} ({transaction.Date:d}) - Status: {transaction.Status}");
                skippedCount++;
            }
        }

        _logger?.LogInformation("CompleteReconciliation: Reconciled {Reconciled} transactions, skipped {Skipped}",
            reconciledCount, skippedCount);

        // Validate that all transactions are cleared
        if (unclearedPayees.Count > 0)
        {
            // The message lists at most five entries; with seven uncleared transactions it shows
            // the first five followed by "... and 2 more".
            var payeeList = unclearedPayees.Count <= 5
                ? string.Join("\n", unclearedPayees)
                : $"{string.Join("\n", unclearedPayees.Take(5))}\n... and {unclearedPayees.Count - 5} more";

            _logger?.LogError("CompleteReconciliation: Blocked - {Count} transactions are not cleared", unclearedPayees.Count);
            throw new InvalidOperationException(
                $"Cannot complete reconciliation. {unclearedPayees.Count} transaction(s) must be cleared first:\n{payeeList}");
        }

        // Update notes if provided
        if (!string.IsNullOrWhiteSpace(command.Notes))
        {
            reconciliation.SetNotes(command.Notes);
        }

        _logger?.LogInformation("CompleteReconciliation: Calling reconciliation.Complete()");
        // Complete runs only after every listed, existing transaction has been reconciled. The
        // reconciliation is then updated and a single SaveChangesAsync commits the changes
        // together.
        reconciliation.Complete();
        await _reconciliationRepository.UpdateAsync(reconciliation, cancellationToken);
        _logger?.LogInformation("CompleteReconciliation: Calling SaveChangesAsync");
        await _unitOfWork.SaveChangesAsync(cancellationToken);
        _logger?.LogInformation("CompleteReconciliation: SaveChangesAsync completed");

        // Verify by querying the transactions back
        _logger?.LogInformation("CompleteReconciliation: Verifying persistence by re-querying transactions...");
        // This re-query only logs what was stored for the first three ids; it never changes state
        // or throws.
        foreach (var transactionId in reconciliation.ReconciledTransactionIds.Take(3))
        {
            var verify = await _transactionRepository.GetByIdAsync(
                TransactionId.From(transactionId),
                cancellationToken);

            if (verify != null)
            {
                _logger?.LogInformation("CompleteReconciliation: VERIFY - Transaction {Id} Status={Status} (expected Reconciled=2)",
                    transactionId, verify.Status);
            }
            else
            {
                _logger?.LogWarning("CompleteReconciliation: VERIFY - Transaction {Id} not found on re-query!", transactionId);
            }
        }

        _logger?.LogInformation("CompleteReconciliation: Completed successfully. Reconciliation status now {Status}",
            reconciliation.Status);
    }
}
