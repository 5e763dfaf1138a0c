/*
 * Applies one target status to a list of transaction ids, one id at a time. Each id is loaded from
 * the repository and checked against skip rules, then moved by the domain method that matches the
 * target status. A failure on one id is caught and recorded, so the rest of the batch still runs.
 * Changes are saved in a single call after the loop, and the result returns the counts and error
 * messages.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Transactions.Commands.BatchUpdateTransactionStatus;

/// <summary>
/// Result of batch status update operation
/// </summary>
public record BatchUpdateStatusResult(
    /// <summary>Gets or sets the count of updated.</summary>
    int UpdatedCount,
    /// <summary>Gets or sets the count of skipped.</summary>
    int SkippedCount,
    /// <summary>Gets or sets the collection of errors.</summary>
    IReadOnlyList<string> Errors
);

/// <summary>
/// Handles batch status update with proper domain method usage
/// </summary>
public class BatchUpdateTransactionStatusCommandHandler
    : IRequestHandler<BatchUpdateTransactionStatusCommand, BatchUpdateStatusResult>
{
    /// <summary>
    /// The repository loads each transaction, and the unit of work saves every status change made
    /// in the loop through one SaveChangesAsync call.
    /// </summary>
    private readonly ITransactionRepository _transactionRepository;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<BatchUpdateTransactionStatusCommandHandler> _logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="BatchUpdateTransactionStatusCommandHandler"/> class.
    /// </summary>
    /// <param name="transactionRepository">The transaction repository.</param>
    /// <param name="unitOfWork">The unit of work.</param>
    /// <param name="logger">The logger.</param>
    public BatchUpdateTransactionStatusCommandHandler(
        ITransactionRepository transactionRepository,
        IUnitOfWork unitOfWork,
        ILogger<BatchUpdateTransactionStatusCommandHandler> logger)
    {
        _transactionRepository = transactionRepository;
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    /// <inheritdoc />
    public async Task<BatchUpdateStatusResult> Handle(
        BatchUpdateTransactionStatusCommand request,
        CancellationToken cancellationToken)
    {
        _logger.LogInformation("Batch updating {Count} transactions to status {TargetStatus}",
            request.TransactionIds.Count, request.TargetStatus);

        // Each id adds one to exactly one of these counts, so updated plus skipped equals the
        // number of ids, duplicates included. Only some skips also add an error message.
        var updatedCount = 0;
        var skippedCount = 0;
        var errors = new List<string>();

        foreach (var transactionId in request.TransactionIds)
        {
            try
            {
                var transaction = await _transactionRepository.GetByIdAsync(
                    new TransactionId(transactionId), cancellationToken);

                if (transaction == null)
                {
                    // A missing id is recorded both as an error and as a skip.
                    errors.Add($"Transaction {transactionId} not found");
                    skippedCount++;
                    continue;
                }

                // Domain Rule: Cannot modify reconciled transactions
                if (transaction.Status == TransactionStatus.Reconciled &&
                    request.TargetStatus != TransactionStatus.Reconciled)
                {
                    // A reconciled transaction is never changed to another status. With target
                    // Reconciled it passes this check, then is skipped by the next one as already
                    // at the target.
                    _logger.LogDebug("Skipping reconciled transaction {Id}", transactionId);
                    skippedCount++;
                    continue;
                }

                // Skip if already at target status
                if (transaction.Status == request.TargetStatus)
                {
                    // This skip is silent, with no log and no error, so re-running the same batch
                    // is harmless.
                    skippedCount++;
                    continue;
                }

                // Use domain methods for proper status transitions
                switch (request.TargetStatus)
                {
                    case TransactionStatus.Cleared:
                        // Both Pending and Downloaded can be cleared; any other source status
                        // is skipped without adding an error.
                        if (transaction.Status == TransactionStatus.Pending ||
                            transaction.Status == TransactionStatus.Downloaded)
                        {
                            // The count goes up only after Clear returns. If Clear throws, the
                            // catch below records the id as a skip with an error.
                            transaction.Clear();
                            updatedCount++;
                        }
                        else
                        {
                            _logger.LogDebug("Skipping transaction {Id} - cannot clear from status {Status}",
                                transactionId, transaction.Status);
                            skippedCount++;
                        }
                        break;

                    case TransactionStatus.Pending:
                        // Only Cleared can move back to Pending, so Downloaded cannot become
                        // Pending here.
                        if (transaction.Status == TransactionStatus.Cleared)
                        {
                            // Unclear is the only path back to Pending. For example, a Downloaded
                            // transaction with target Pending is skipped here with only a debug
                            // log.
                            transaction.Unclear();
                            updatedCount++;
                        }
                        else
                        {
                            _logger.LogDebug("Skipping transaction {Id} - cannot set pending from status {Status}",
                                transactionId, transaction.Status);
                            skippedCount++;
                        }
                        break;

                    case TransactionStatus.Reconciled:
                        // Reconciling works only from Cleared. A Pending transaction must first be
                        // run through a batch with target Cleared, then through a second batch
                        // with target Reconciled; otherwise it is skipped without an error.
                        if (transaction.Status == TransactionStatus.Cleared)
                        {
                            transaction.Reconcile();
                            updatedCount++;
                        }
                        else
                        {
                            _logger.LogDebug(
                                "Skipping transaction {Id} - cannot reconcile from status {Status}",
                                transactionId, transaction.Status);
                            skippedCount++;
                        }
                        break;

                    default:
                        // This message is added once for each transaction that reaches this case.
                        // Three such ids give three identical messages.
                        errors.Add($"Unsupported target status: {request.TargetStatus}");
                        skippedCount++;
                        break;
                }
            }
            catch (Exception ex)
            {
                // An exception from loading or from a domain method is recorded against its id,
                // and the loop goes on to the next id.
                _logger.LogWarning(ex, "Error updating transaction {Id} to {TargetStatus}",
                    transactionId, request.TargetStatus);
                errors.Add($"Transaction {transactionId}: {ex.Message}");
                skippedCount++;
            }
        }

        // Saving happens once, and only if at least one transaction changed. When every id is
        // skipped, nothing is written.
        if (updatedCount > 0)
        {
            await _unitOfWork.SaveChangesAsync(cancellationToken);
        }

        _logger.LogInformation(
            "Batch status update complete: {UpdatedCount} updated, {SkippedCount} skipped",
            updatedCount, skippedCount);

        // The error list built during the loop is returned as the result's read-only list.
        return new BatchUpdateStatusResult(updatedCount, skippedCount, errors);
    }
}
