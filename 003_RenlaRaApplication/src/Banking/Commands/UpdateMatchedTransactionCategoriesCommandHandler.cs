/*
 * Fills in missing categories on pending bank transactions that are already matched, copying the
 * category from the transaction each one is matched to. Handle loads every pending record, keeps
 * those with a match and no category, looks up each distinct matched transaction once, then
 * assigns the categories. It saves through the unit of work only when at least one record changed.
 * Exceptions are caught and returned as a failed result instead of being thrown.
 */
using RenlaRa.Domain.Banking;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Transactions;
using MediatR;
using Microsoft.Extensions.Logging;

namespace RenlaRa.Application.Banking.Commands;

/// <summary>
/// Updates pending bank transactions that are already matched but lack categories.
/// </summary>
public class UpdateMatchedTransactionCategoriesCommandHandler
    : IRequestHandler<UpdateMatchedTransactionCategoriesCommand, UpdateMatchedTransactionCategoriesResult>
{
    private readonly IPendingBankTransactionRepository _pendingRepository;
    private readonly ITransactionRepository _transactionRepository;
    private readonly Common.Interfaces.IUnitOfWork _unitOfWork;
    /// <summary>
    /// The logger is optional, and every call uses the null-conditional operator, so the handler
    /// also runs without one.
    /// </summary>
    private readonly ILogger<UpdateMatchedTransactionCategoriesCommandHandler>? _logger;

    public UpdateMatchedTransactionCategoriesCommandHandler(
        IPendingBankTransactionRepository pendingRepository,
        ITransactionRepository transactionRepository,
        Common.Interfaces.IUnitOfWork unitOfWork,
        ILogger<UpdateMatchedTransactionCategoriesCommandHandler>? logger = null)
    {
        _pendingRepository = pendingRepository;
        _transactionRepository = transactionRepository;
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    public async Task<UpdateMatchedTransactionCategoriesResult> Handle(
        UpdateMatchedTransactionCategoriesCommand request,
        CancellationToken cancellationToken)
    {
        try
        {
            // Get all pending transactions matched to transactions but without categories
            var pendingWithoutCategories = await _pendingRepository.GetAllAsync(cancellationToken);
            // Filtering happens in memory after all pending records are loaded, not in the
            // repository query.
            var toUpdate = pendingWithoutCategories
                .Where(p => p.MatchedTransactionId != null && p.AssignedCategoryId == null)
                .ToList();

            // When nothing qualifies, the handler returns Ok(0) without any transaction lookups or
            // a save.
            if (toUpdate.Count == 0)
            {
                _logger?.LogDebug("[UpdateMatchedCategories] No pending transactions need category updates");
                return UpdateMatchedTransactionCategoriesResult.Ok(0);
            }

            _logger?.LogInformation(
                "[UpdateMatchedCategories] Found {Count} matched transactions without categories",
                toUpdate.Count);

            // Get the unique transaction IDs
            var transactionIds = toUpdate
                .Select(p => p.MatchedTransactionId!)
                .Distinct()
                .ToList();

            // Fetch each matched transaction
            var matchedTransactions = new Dictionary<Guid, CategoryId?>();
            // Because the IDs are distinct, two pending records matched to the same transaction
            // cause only one lookup. A transaction that is not found gets no dictionary entry.
            foreach (var txnId in transactionIds)
            {
                var txn = await _transactionRepository.GetByIdAsync(txnId, cancellationToken);
                if (txn != null)
                {
                    // A null category is stored too, keyed by the underlying Guid, and the loop
                    // below skips it.
                    matchedTransactions[txnId.Value] = txn.CategoryId;
                }
            }

            // Update pending transactions with categories from matched transactions
            var updated = 0;
            foreach (var pending in toUpdate)
            {
                // Example: pending P1 and P2 match A, which has a category, and P3 matches B,
                // whose category is null. P1 and P2 get A's category, P3 is left unchanged, and
                // updated ends at 2.
                if (matchedTransactions.TryGetValue(pending.MatchedTransactionId!.Value, out var categoryId) &&
                    categoryId != null)
                {
                    pending.AssignCategory(categoryId);
                    updated++;
                    _logger?.LogDebug(
                        "[UpdateMatchedCategories] Assigned category {CategoryId} to pending {PendingId} from match {MatchId}",
                        categoryId.Value, pending.Id.Value, pending.MatchedTransactionId!.Value);
                }
            }

            // Skips the save when no pending record was changed.
            if (updated > 0)
            {
                await _unitOfWork.SaveChangesAsync(cancellationToken);
                _logger?.LogInformation(
                    "[UpdateMatchedCategories] Updated {Count} transactions with categories from matches",
                    updated);
            }

            return UpdateMatchedTransactionCategoriesResult.Ok(updated);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[UpdateMatchedCategories] Failed to update categories: {Message}", ex.Message);
            // The failed result carries only the exception message; its full detail goes to the
            // log above.
            return UpdateMatchedTransactionCategoriesResult.Failed(ex.Message);
        }
    }
}
