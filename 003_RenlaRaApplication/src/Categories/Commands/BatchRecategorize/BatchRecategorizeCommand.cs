/*
 * Applies a manual category change to many transactions in one request and reports how each item
 * ended. The handler first checks which requested category IDs exist. It then walks the items in
 * order, sorting each into success, skip or error. SaveChangesAsync is called once at the end, and
 * only when at least one item succeeded. Guid.Empty as the new category means remove the category,
 * and every change records the transaction's previous category in an undo map returned with the
 * counts and messages.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Categories.Commands.BatchRecategorize;

public record BatchRecategorizeCommand(IReadOnlyList<RecategorizationItem> Items)
    : ICommand<BatchRecategorizeResultDto>;

public class BatchRecategorizeCommandHandler : IRequestHandler<BatchRecategorizeCommand, BatchRecategorizeResultDto>
{
    private readonly ITransactionRepository _transactionRepository;
    private readonly ICategoryRepository _categoryRepository;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<BatchRecategorizeCommandHandler> _logger;

    public BatchRecategorizeCommandHandler(
        ITransactionRepository transactionRepository,
        ICategoryRepository categoryRepository,
        IUnitOfWork unitOfWork,
        ILogger<BatchRecategorizeCommandHandler> logger)
    {
        _transactionRepository = transactionRepository;
        _categoryRepository = categoryRepository;
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    public async Task<BatchRecategorizeResultDto> Handle(BatchRecategorizeCommand command, CancellationToken cancellationToken)
    {
        int successCount = 0;
        int skippedCount = 0;
        var errors = new List<string>();
        // Maps a transaction ID to the category it had before this batch changed it, with
        // Guid.Empty meaning it had none; if an ID appears twice in Items, a later successful
        // change overwrites the earlier entry.
        var undoSnapshot = new Dictionary<Guid, Guid>();

        // Pre-fetch all referenced category IDs and verify existence
        var categoryIds = command.Items
            .Select(i => i.NewCategoryId)
            .Where(id => id != Guid.Empty)
            .Distinct()
            .ToList();

        // Guid.Empty is seeded as valid so uncategorize requests pass the check below; it was
        // filtered out above, so it is never looked up. Each distinct ID is fetched once, so 50
        // items naming 3 categories cost 3 lookups.
        var validCategoryIds = new HashSet<Guid> { Guid.Empty };
        foreach (var catId in categoryIds)
        {
            var exists = await _categoryRepository.GetByIdAsync(new CategoryId(catId), cancellationToken);
            if (exists != null)
            {
                validCategoryIds.Add(catId);
            }
        }

        foreach (var item in command.Items)
        {
            try
            {
                // An unknown category counts as a failure, not a skip, and no transaction is
                // loaded for it.
                if (!validCategoryIds.Contains(item.NewCategoryId))
                {
                    errors.Add($"Category {item.NewCategoryId} not found.");
                    continue;
                }

                var transaction = await _transactionRepository.GetByIdAsync(
                    new TransactionId(item.TransactionId), cancellationToken);

                if (transaction == null)
                {
                    errors.Add($"Transaction {item.TransactionId} not found.");
                    continue;
                }

                // Split and pending transactions are skipped quietly, while voided ones become
                // errors; the order of these checks decides which bucket an item lands in.
                if (transaction.IsSplit)
                {
                    skippedCount++;
                    continue;
                }

                if (transaction.Status == TransactionStatus.Void)
                {
                    errors.Add($"Transaction {item.TransactionId} is voided and cannot be recategorized.");
                    continue;
                }
                if (transaction.Status == TransactionStatus.Pending)
                {
                    skippedCount++;
                    continue;
                }

                // Sentinel Guid.Empty means uncategorize
                if (item.NewCategoryId == Guid.Empty)
                {
                    // Already uncategorized, so there is nothing to change: it counts as a skip
                    // and writes no undo entry.
                    if (transaction.CategoryId == null)
                    {
                        skippedCount++;
                        continue;
                    }

                    undoSnapshot[item.TransactionId] = transaction.CategoryId.Value;
                    transaction.Uncategorize(CategorySource.Manual);
                    await _transactionRepository.UpdateAsync(transaction, cancellationToken);
                    successCount++;
                    continue;
                }

                var targetCategoryId = new CategoryId(item.NewCategoryId);
                // Compares CategoryId values, so a request for the category the transaction
                // already has is a skip, not a success, and adds no undo entry.
                if (transaction.CategoryId == targetCategoryId)
                {
                    skippedCount++;
                    continue;
                }

                // A transaction that had no category records Guid.Empty, the same sentinel the
                // request uses for uncategorize.
                undoSnapshot[item.TransactionId] = transaction.CategoryId?.Value ?? Guid.Empty;
                transaction.Categorize(targetCategoryId, CategorySource.Manual);
                await _transactionRepository.UpdateAsync(transaction, cancellationToken);
                successCount++;
            }
            catch (Exception ex)
            {
                // An exception from one item is logged and turned into one error message, and the
                // loop goes on; changes made for earlier items stay in place.
                _logger.LogWarning(ex, "Failed to recategorize transaction {TransactionId}", item.TransactionId);
                errors.Add($"Transaction {item.TransactionId}: {ex.Message}");
            }
        }

        // Nothing is saved when every item failed or was skipped; otherwise all successful updates
        // go through this single save call.
        if (successCount > 0)
        {
            await _unitOfWork.SaveChangesAsync(cancellationToken);
        }

        _logger.LogInformation(
            "Batch recategorize complete: {Success} succeeded, {Skipped} skipped, {Failures} failed",
            successCount, skippedCount, errors.Count);

        // FailureCount is the number of messages, which matches because every failure path adds
        // exactly one message.
        return new BatchRecategorizeResultDto
        {
            SuccessCount = successCount,
            FailureCount = errors.Count,
            SkippedCount = skippedCount,
            Errors = errors,
            UndoSnapshot = undoSnapshot
        };
    }
}
