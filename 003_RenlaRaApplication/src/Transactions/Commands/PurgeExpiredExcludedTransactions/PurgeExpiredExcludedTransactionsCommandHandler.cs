/*
 * Removes transactions with Excluded status whose ProcessedAt is older than the command's
 * retention period, and returns how many were deleted. A DbException while loading them is logged
 * at debug level and counted as zero purged. Transactions without ProcessedAt are never purged.
 */
using System.Data.Common;
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Transactions.Commands.PurgeExpiredExcludedTransactions;

public class PurgeExpiredExcludedTransactionsCommandHandler
    : IRequestHandler<PurgeExpiredExcludedTransactionsCommand, int>
{
    private readonly ITransactionRepository _transactionRepository;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<PurgeExpiredExcludedTransactionsCommandHandler> _logger;

    public PurgeExpiredExcludedTransactionsCommandHandler(
        ITransactionRepository transactionRepository,
        IUnitOfWork unitOfWork,
        ILogger<PurgeExpiredExcludedTransactionsCommandHandler> logger)
    {
        _transactionRepository = transactionRepository;
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    public async Task<int> Handle(
        PurgeExpiredExcludedTransactionsCommand request,
        CancellationToken cancellationToken)
    {
        IReadOnlyList<Transaction> excluded;
        try
        {
            excluded = await _transactionRepository.GetByStatusAsync(
                TransactionStatus.Excluded,
                cancellationToken);
        }
        catch (DbException ex)
        {
            _logger.LogDebug(ex, "Purge skipped — database not ready");
            return 0;
        }

        // With RetentionDays 30, the cutoff is 30 days before now in UTC. The comparison is
        // strict, so a ProcessedAt exactly at the cutoff is kept.
        var cutoff = DateTime.UtcNow.AddDays(-request.RetentionDays);
        var expired = excluded
            .Where(t => t.ProcessedAt.HasValue && t.ProcessedAt.Value < cutoff)
            .ToList();

        // Returns without saving when nothing has expired.
        if (expired.Count == 0)
            return 0;

        foreach (var transaction in expired)
            await _transactionRepository.DeleteAsync(transaction, cancellationToken);

        // A single save commits all the deletions together.
        await _unitOfWork.SaveChangesAsync(cancellationToken);
        return expired.Count;
    }
}
