/*
 * Applies one action to many transactions by sending a MediatR command per id, catching each id's
 * failure so the rest still run, and tallying the outcome into a BulkOperationResult. Most public
 * methods return BulkOperationResult.Empty() for an empty id list before logging anything. Field
 * edits build one UpdateTransactionRequest and hand it to UpdateBatchAsync, which sends it for
 * every id. Status changes and auto-categorization instead send a single batch command for the
 * whole list, and handle errors differently from the per-id loops.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Transactions.Commands.AutoCategorizeTransactions;
using RenlaRa.Application.Transactions.Commands.BatchUpdateTransactionStatus;
using RenlaRa.Application.Transactions.Commands.CategorizeTransaction;
using RenlaRa.Application.Transactions.Commands.DeleteTransaction;
using RenlaRa.Application.Transactions.Commands.UpdateTransaction;
using RenlaRa.Application.Transactions.DTOs;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Transactions.Coordinators;

public class BulkTransactionCoordinator : IBulkTransactionCoordinator
{
    /// <summary>
    /// The mediator is the only route to the handlers, and the class keeps no state between calls
    /// beyond these two injected services.
    /// </summary>
    private readonly IMediator _mediator;
    private readonly ILogger<BulkTransactionCoordinator> _logger;

    public BulkTransactionCoordinator(IMediator mediator, ILogger<BulkTransactionCoordinator> logger)
    {
        _mediator = mediator;
        _logger = logger;
    }

    public async Task<BulkOperationResult> DeleteSelectedAsync(
        IReadOnlyList<Guid> transactionIds,
        bool allowReconciledModification = false,
        CancellationToken ct = default)
    {
        // With no ids there is nothing to log or send; Empty() has FailureCount 0, so AllSucceeded
        // reads true.
        if (transactionIds.Count == 0)
        {
            return BulkOperationResult.Empty();
        }

        _logger.LogDebug(
            "Deleting {Count} selected transactions (allowReconciled: {AllowReconciled})",
            transactionIds.Count,
            allowReconciledModification);

        var errors = new List<BulkOperationError>();
        var successCount = 0;

        // Ids are processed one at a time in list order, awaiting each send before the next. A
        // duplicate id is sent again and counted again, so [a, a] gives TotalCount 2.
        foreach (var id in transactionIds)
        {
            try
            {
                await _mediator.Send(
                    new DeleteTransactionCommand(id, allowReconciledModification),
                    ct);

                successCount++;
            }
            catch (Exception ex)
            {
                // Any exception from the send or its handler is recorded against this id and the
                // loop moves on; if the token's cancellation surfaces as an exception here, it is
                // recorded the same way.
                _logger.LogWarning(ex, "Failed to delete transaction {TransactionId}", id);
                errors.Add(new BulkOperationError(id, ex.Message));
            }
        }

        // Each id adds to exactly one of successCount or errors, so SuccessCount + FailureCount
        // equals TotalCount; for example 5 ids with 2 throwing give 3, 2 and 5.
        return new BulkOperationResult
        {
            SuccessCount = successCount,
            FailureCount = errors.Count,
            TotalCount = transactionIds.Count,
            Errors = errors
        };
    }

    public async Task<BulkOperationResult> CategorizeSelectedAsync(
        IReadOnlyList<Guid> transactionIds,
        Guid categoryId,
        CancellationToken ct = default)
    {
        if (transactionIds.Count == 0)
        {
            return BulkOperationResult.Empty();
        }

        _logger.LogDebug(
            "Categorizing {Count} transactions with category {CategoryId}",
            transactionIds.Count,
            categoryId);

        var errors = new List<BulkOperationError>();
        var successCount = 0;

        foreach (var id in transactionIds)
        {
            try
            {
                // Every command pairs the chosen category with BusinessType Personal and a null
                // BusinessPortion, whatever the transaction held before.
                await _mediator.Send(
                    new CategorizeTransactionCommand(
                        TransactionId: id,
                        CategoryId: categoryId,
                        BusinessType: RenlaRa.Domain.Transactions.BusinessType.Personal,
                        BusinessPortion: null),
                    ct);

                successCount++;
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to categorize transaction {TransactionId}", id);
                errors.Add(new BulkOperationError(id, ex.Message));
            }
        }

        return new BulkOperationResult
        {
            SuccessCount = successCount,
            FailureCount = errors.Count,
            TotalCount = transactionIds.Count,
            Errors = errors
        };
    }

    public async Task<BulkOperationResult> MarkAsBusinessAsync(
        IReadOnlyList<Guid> transactionIds,
        Guid? businessId = null,
        decimal businessPortion = 1.0m,
        CancellationToken ct = default)
    {
        if (transactionIds.Count == 0)
        {
            return BulkOperationResult.Empty();
        }

        _logger.LogDebug(
            "Marking {Count} transactions as business (portion: {Portion})",
            transactionIds.Count,
            businessPortion);

        // One request is built and reused for every id. A businessPortion of 1.0m, the default,
        // marks the whole amount; the value is forwarded as given.
        var request = new UpdateTransactionRequest
        {
            BusinessType = RenlaRa.Domain.Transactions.BusinessType.Business,
            BusinessId = businessId,
            BusinessPortion = businessPortion
        };

        return await UpdateBatchAsync(transactionIds, request, ct);
    }

    public async Task<BulkOperationResult> MarkAsPersonalAsync(
        IReadOnlyList<Guid> transactionIds,
        CancellationToken ct = default)
    {
        if (transactionIds.Count == 0)
        {
            return BulkOperationResult.Empty();
        }

        _logger.LogDebug("Marking {Count} transactions as personal", transactionIds.Count);

        // Personal marking sends a null portion and leaves BusinessId out of the initializer.
        var request = new UpdateTransactionRequest
        {
            BusinessType = RenlaRa.Domain.Transactions.BusinessType.Personal,
            BusinessPortion = null
        };

        return await UpdateBatchAsync(transactionIds, request, ct);
    }

    public async Task<BatchUpdateStatusResult> BatchUpdateStatusAsync(
        IReadOnlyList<Guid> transactionIds,
        TransactionStatus targetStatus,
        CancellationToken ct = default)
    {
        // This method has no empty-list check, so an empty list is still sent as a command.
        // Exceptions are not caught here and reach the caller, and the result comes straight from
        // the batch handler.
        _logger.LogDebug(
            "Batch updating {Count} transactions to status {TargetStatus}",
            transactionIds.Count,
            targetStatus);

        return await _mediator.Send(
            new BatchUpdateTransactionStatusCommand(transactionIds, targetStatus),
            ct);
    }

    public async Task<BulkOperationResult> BatchEditFieldsAsync(
        IReadOnlyList<Guid> transactionIds,
        UpdateTransactionRequest editRequest,
        CancellationToken ct = default)
    {
        // The caller's request is forwarded unchanged and sent once per id.
        if (transactionIds.Count == 0)
        {
            return BulkOperationResult.Empty();
        }

        _logger.LogDebug(
            "Batch editing {Count} transactions",
            transactionIds.Count);

        return await UpdateBatchAsync(transactionIds, editRequest, ct);
    }

    public async Task<AutoCategorizationResultDto> AutoCategorizeAsync(
        IReadOnlyList<Guid> transactionIds,
        bool applyHighConfidence = false,
        decimal? confidenceThreshold = null,
        IProgress<AiCategorizationProgress>? progress = null,
        CancellationToken ct = default)
    {
        // The try covers the whole batch send, so any exception yields one summary result rather
        // than per-id detail.
        try
        {
            _logger.LogDebug(
                "Auto-categorizing {Count} transactions (apply: {Apply}, threshold: {Threshold})",
                transactionIds.Count,
                applyHighConfidence,
                confidenceThreshold);

            return await _mediator.Send(
                new AutoCategorizeTransactionsCommand(
                    transactionIds,
                    applyHighConfidence,
                    confidenceThreshold,
                    progress),
                ct);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Auto-categorization failed for {Count} transactions", transactionIds.Count);
            // On failure every requested id is reported as failed: 10 ids give TotalProcessed 0,
            // Failed 10 and no per-transaction results, even if some work finished before the
            // throw.
            return new AutoCategorizationResultDto
            {
                TotalProcessed = 0,
                Failed = transactionIds.Count,
                Results = Array.Empty<TransactionCategorizationResultDto>()
            };
        }
    }

    public async Task<BulkOperationResult> AddTagsToSelectedAsync(
        IReadOnlyList<Guid> transactionIds,
        IReadOnlyList<string> tagNames,
        IReadOnlyDictionary<Guid, IReadOnlyList<string>> existingTagsByTransaction,
        CancellationToken ct = default)
    {
        // Either list being empty makes the call a no-op.
        if (transactionIds.Count == 0 || tagNames.Count == 0)
        {
            return BulkOperationResult.Empty();
        }

        _logger.LogDebug(
            "Adding {TagCount} tags to {Count} transactions",
            tagNames.Count,
            transactionIds.Count);

        var errors = new List<BulkOperationError>();
        var successCount = 0;

        foreach (var id in transactionIds)
        {
            try
            {
                // An id with no entry in the dictionary is treated as having no tags yet.
                var existing = existingTagsByTransaction.TryGetValue(id, out var value)
                    ? value
                    : Array.Empty<string>();

                // Union keeps existing tags first, then adds new names not already present,
                // comparing case-insensitively and keeping the first spelling seen. Existing
                // ["Travel"] with new ["travel", "Food"] gives ["Travel", "Food"].
                var combined = existing
                    .Union(tagNames, StringComparer.OrdinalIgnoreCase)
                    .ToList();

                // The merged list, not just the new names, goes into TagNames, so existing tags
                // are part of what is sent; only TagNames is set in this request.
                await _mediator.Send(
                    new UpdateTransactionCommand(
                        id,
                        new UpdateTransactionRequest { TagNames = combined }),
                    ct);

                successCount++;
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to add tags to transaction {TransactionId}", id);
                errors.Add(new BulkOperationError(id, ex.Message));
            }
        }

        return new BulkOperationResult
        {
            SuccessCount = successCount,
            FailureCount = errors.Count,
            TotalCount = transactionIds.Count,
            Errors = errors
        };
    }

    public async Task<BulkOperationResult> ClearTagsForSelectedAsync(
        IReadOnlyList<Guid> transactionIds,
        CancellationToken ct = default)
    {
        if (transactionIds.Count == 0)
        {
            return BulkOperationResult.Empty();
        }

        _logger.LogDebug(
            "Clearing tags from {Count} transactions",
            transactionIds.Count);

        // Clearing sends an empty tag array rather than leaving TagNames unset.
        return await UpdateBatchAsync(
            transactionIds,
            new UpdateTransactionRequest { TagNames = Array.Empty<string>() },
            ct);
    }

    public async Task<BulkOperationResult> SetPayeeAsync(
        IReadOnlyList<Guid> transactionIds,
        string? payee,
        CancellationToken ct = default)
    {
        if (transactionIds.Count == 0)
        {
            return BulkOperationResult.Empty();
        }

        _logger.LogDebug(
            "Setting payee to '{Payee}' on {Count} transactions",
            payee ?? "(clear)",
            transactionIds.Count);

        // A null payee is turned into an empty string, so clearing sends "" while the log shows
        // "(clear)".
        return await UpdateBatchAsync(transactionIds, new UpdateTransactionRequest { Payee = payee ?? string.Empty }, ct);
    }

    /// <summary>
    /// Shared loop for the field-update operations. It has no empty-list check of its own and
    /// relies on callers for that; an empty list would simply return all counts at zero. The same
    /// request instance is sent for every id.
    /// </summary>
    private async Task<BulkOperationResult> UpdateBatchAsync(
        IReadOnlyList<Guid> transactionIds,
        UpdateTransactionRequest request,
        CancellationToken ct)
    {
        var errors = new List<BulkOperationError>();
        var successCount = 0;

        foreach (var id in transactionIds)
        {
            try
            {
                await _mediator.Send(new UpdateTransactionCommand(id, request), ct);
                successCount++;
            }
            catch (Exception ex)
            {
                // The warning text is the same whichever public method started the update.
                _logger.LogWarning(ex, "Failed to update transaction {TransactionId}", id);
                errors.Add(new BulkOperationError(id, ex.Message));
            }
        }

        return new BulkOperationResult
        {
            SuccessCount = successCount,
            FailureCount = errors.Count,
            TotalCount = transactionIds.Count,
            Errors = errors
        };
    }
}
