/*
 * Marks a batch of pending transactions as cleared and reports how many were accepted or skipped.
 * Each id is loaded and handled on its own. A missing id, a non-Pending status or an exception
 * adds to the skipped count, so one bad id does not stop the rest. The Clear calls are written
 * together by a single SaveChangesAsync after the loop, which runs only if at least one
 * transaction was accepted.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Transactions.Commands.AcceptTransactions;

/// <summary>
/// Handles the AcceptTransactionsCommand.
/// </summary>
public class AcceptTransactionsCommandHandler : IRequestHandler<AcceptTransactionsCommand, AcceptTransactionsResult>
{
    private readonly ITransactionRepository _transactionRepository;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<AcceptTransactionsCommandHandler> _logger;

    public AcceptTransactionsCommandHandler(
        ITransactionRepository transactionRepository,
        IUnitOfWork unitOfWork,
        ILogger<AcceptTransactionsCommandHandler> logger)
    {
        _transactionRepository = transactionRepository;
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    public async Task<AcceptTransactionsResult> Handle(
        AcceptTransactionsCommand request,
        CancellationToken cancellationToken)
    {
        _logger.LogInformation("Accepting {Count} transactions", request.TransactionIds.Count);

        var acceptedCount = 0;
        var skippedCount = 0;
        var errors = new List<string>();

        // Ids are processed in list order, and duplicate ids are not removed, so each occurrence
        // triggers its own lookup.
        foreach (var transactionId in request.TransactionIds)
        {
            try
            {
                var transaction = await _transactionRepository.GetByIdAsync(
                    new TransactionId(transactionId),
                    cancellationToken);

                if (transaction is null)
                {
                    errors.Add($"Transaction {transactionId} not found");
                    skippedCount++;
                    continue;
                }

                // Non-Pending transactions are skipped without an error message, so the error
                // count can be lower than the skipped count. For example, ids for a missing, an
                // already-cleared and a pending transaction give 1 accepted, 2 skipped and 1
                // error.
                if (transaction.Status != TransactionStatus.Pending)
                {
                    _logger.LogDebug(
                        "Skipping transaction {Id} - status is {Status}, not Pending",
                        transactionId, transaction.Status);
                    skippedCount++;
                    continue;
                }

                // Nothing is saved inside the loop; the cleared state is persisted by the save
                // after the loop.
                transaction.Clear();
                acceptedCount++;

                _logger.LogDebug("Accepted transaction {Id} for '{Payee}'",
                    transactionId,
                    transaction.PayeeDisplayName ?? transaction.PayeeOriginalName);
            }
            catch (Exception ex)
            {
                // The catch covers both the lookup and Clear, so a failure on one id is recorded
                // as an error and the loop continues.
                _logger.LogWarning(ex, "Error accepting transaction {Id}", transactionId);
                errors.Add($"Transaction {transactionId}: {ex.Message}");
                skippedCount++;
            }
        }

        // An empty id list, or a batch where every transaction is skipped, returns without calling
        // SaveChangesAsync.
        if (acceptedCount > 0)
        {
            await _unitOfWork.SaveChangesAsync(cancellationToken);
        }

        _logger.LogInformation(
            "Accept complete: {AcceptedCount} accepted, {SkippedCount} skipped",
            acceptedCount, skippedCount);

        return new AcceptTransactionsResult(acceptedCount, skippedCount, errors);
    }
}
