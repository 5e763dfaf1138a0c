using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Transactions;
using RenlaRa.Infrastructure.Data.DataModels;

namespace RenlaRa.Infrastructure.Data.Repositories;

public partial class TransactionRepository : ITransactionRepository
{
    /// <summary>
    /// Applies the central predicate set as server-side IQueryable operations,
    /// so the SQL provider translates each filter to WHERE clauses.
    ///
    /// uncategorizedOnly uses navigation-property traversal
    /// (Splits.Any(...)) which EF Core translates to EXISTS subqueries.
    /// </summary>
    private static IQueryable<Transaction> ApplyServerSideFilters(
        IQueryable<Transaction> query,
        DateOnly? startDate, DateOnly? endDate,
        bool? uncategorizedOnly, bool? hasAISuggestion,
        bool? incomeOnly, bool? expenseOnly,
        decimal? minAmount, decimal? maxAmount,
        string? categoryMethod,
        TransactionStatus? status,
        bool activeOnly)
    {
        // Here activeOnly excludes both Void and Excluded. The single-purpose getters below exclude
        // only Void.
        if (activeOnly)
        {
            query = query.Where(t => t.Status != TransactionStatus.Void && t.Status != TransactionStatus.Excluded);
        }

        // An explicit status is ANDed with activeOnly. Asking for Void or Excluded while activeOnly
        // is true therefore returns nothing.
        if (status.HasValue)
        {
            // The value is copied to a local so the lambda captures a plain value rather than the
            // nullable parameter.
            var statusValue = status.Value;
            query = query.Where(t => t.Status == statusValue);
        }

        // The start and end dates are both inclusive. A start date after the end date yields an
        // empty result.
        if (startDate.HasValue)
        {
            var sd = startDate.Value;
            query = query.Where(t => t.Date >= sd);
        }

        if (endDate.HasValue)
        {
            var ed = endDate.Value;
            query = query.Where(t => t.Date <= ed);
        }

        if (uncategorizedOnly == true)
        {
            // A transaction counts as uncategorized only if it is not a transfer half and either
            // has no splits and no category of its own, or has at least one split with no
            // category. A split transaction is judged by its splits alone, so a parent CategoryId
            // of null with every split categorized does not match.
            query = query.Where(t => t.TransferPairId == null &&
                ((!t.Splits.Any() && t.CategoryId == null) || t.Splits.Any(s => s.CategoryId == null)));
        }

        if (hasAISuggestion == true)
        {
            query = query.Where(t => t.AiSuggestedCategoryId != null);
        }

        // If both incomeOnly and expenseOnly are true, incomeOnly wins. Zero amounts fail both
        // tests, so either flag drops them.
        if (incomeOnly == true)
        {
            query = query.Where(t => t.Amount.Amount > 0);
        }
        else if (expenseOnly == true)
        {
            query = query.Where(t => t.Amount.Amount < 0);
        }

        if (minAmount.HasValue)
        {
            // This compares magnitude, so sign is ignored. For example, minAmount 50 keeps 75 and
            // -75 but drops 20 and -20. Combine it with incomeOnly or expenseOnly to also restrict
            // the sign.
            query = query.Where(t =>
                (t.Amount.Amount >= minAmount.Value) ||
                (t.Amount.Amount <= -minAmount.Value));
        }

        if (maxAmount.HasValue)
        {
            // This is a magnitude bound as well. For example, maxAmount 100 keeps everything from
            // -100 through 100 inclusive. A maxAmount below minAmount yields no rows.
            query = query.Where(t =>
                (t.Amount.Amount <= maxAmount.Value && t.Amount.Amount >= -maxAmount.Value));
        }

        // A null, empty or whitespace-only method means no filter is applied.
        if (!string.IsNullOrWhiteSpace(categoryMethod))
        {
            // Contains matches a substring and translates to a SQL LIKE-style test. Case
            // sensitivity follows the database collation.
            query = query.Where(t => t.CategoryMethod != null && t.CategoryMethod.Contains(categoryMethod));
        }

        return query;
    }

    /// <summary>
    /// Gets all transactions for an account.
    /// </summary>
    /// <param name="accountId">The account ID.</param>
    /// <param name="activeOnly">Whether to exclude voided transactions.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>List of transactions.</returns>
    public async Task<IReadOnlyList<Transaction>> GetByAccountAsync(
        AccountId accountId,
        bool activeOnly = true,
        CancellationToken cancellationToken = default)
    {
        // Unlike ApplyServerSideFilters, activeOnly here excludes only Void, so Excluded
        // transactions are returned.
        var query = _context.Transactions
            .Where(t => t.AccountId == accountId);

        if (activeOnly)
        {
            query = query.Where(t => t.Status != TransactionStatus.Void);
        }

        // Rows are ordered by date only, so transactions on the same date come back in no
        // guaranteed order.
        return await query
            .OrderByDescending(t => t.Date)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Gets uncategorized transactions for an account.
    /// </summary>
    /// <param name="accountId">The account ID.</param>
    /// <param name="limit">Maximum number to return.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>List of uncategorized transactions.</returns>
    public async Task<IReadOnlyList<Transaction>> GetUncategorizedAsync(
        AccountId accountId,
        int limit = 100,
        CancellationToken cancellationToken = default)
    {
        // Exclude transfer-half transactions: a paired transfer is deliberately
        // Category-less, so it must never show up as "uncategorized" — it needs
        // no action and recategorizing it would break the mirror invariant
        // (categorizing one half moves only that half).
        var results = await _context.Transactions
            .Where(t => t.AccountId == accountId &&
                       t.TransferPairId == null &&
                       ((!t.Splits.Any() && t.CategoryId == null) || t.Splits.Any(s => s.CategoryId == null)))
            .OrderByDescending(t => t.Date)
            .Take(limit)
            .ToListAsync(cancellationToken);

        return results;
    }

    /// <summary>
    /// Gets pending transactions for an account.
    /// </summary>
    /// <param name="accountId">The account ID.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>List of pending transactions.</returns>
    public async Task<IReadOnlyList<Transaction>> GetPendingAsync(
        AccountId accountId,
        CancellationToken cancellationToken = default)
    {
        return await _context.Transactions
            .Where(t => t.AccountId == accountId &&
                       t.Status == TransactionStatus.Pending)
            .OrderByDescending(t => t.Date)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Gets cleared transactions for an account (not yet reconciled).
    /// </summary>
    /// <param name="accountId">The account ID.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>List of cleared transactions.</returns>
    public async Task<IReadOnlyList<Transaction>> GetClearedAsync(
        AccountId accountId,
        CancellationToken cancellationToken = default)
    {
        return await _context.Transactions
            .Where(t => t.AccountId == accountId &&
                       t.Status == TransactionStatus.Cleared)
            .OrderByDescending(t => t.Date)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Gets transactions by category for an account.
    /// </summary>
    /// <param name="categoryId">The category ID.</param>
    /// <param name="startDate">Optional start date.</param>
    /// <param name="endDate">Optional end date.</param>
    /// <param name="activeOnly">Whether to exclude voided transactions.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>List of transactions.</returns>
    public async Task<IReadOnlyList<Transaction>> GetByCategoryAsync(
        CategoryId categoryId,
        DateOnly? startDate = null,
        DateOnly? endDate = null,
        bool activeOnly = true,
        CancellationToken cancellationToken = default)
    {
        // This matches the transaction's own CategoryId only. Categories assigned on splits are
        // not searched.
        var query = _context.Transactions
            .Where(t => t.CategoryId == categoryId);

        if (startDate.HasValue)
        {
            // The date bounds are inclusive.
            query = query.Where(t => t.Date >= startDate.Value);
        }

        if (endDate.HasValue)
        {
            query = query.Where(t => t.Date <= endDate.Value);
        }

        if (activeOnly)
        {
            query = query.Where(t => t.Status != TransactionStatus.Void);
        }

        return await query
            .OrderByDescending(t => t.Date)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Gets transactions for a specific payee.
    /// </summary>
    /// <param name="payeeId">The payee ID.</param>
    /// <param name="limit">Maximum number to return.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>List of transactions.</returns>
    public async Task<IReadOnlyList<Transaction>> GetByPayeeAsync(
        PayeeId payeeId,
        int limit = 100,
        CancellationToken cancellationToken = default)
    {
        // The newest limit rows are returned, and a limit of 0 returns none. Use
        // GetAllByPayeeAsync for the full set.
        return await _context.Transactions
            .Where(t => t.PayeeId == payeeId)
            .OrderByDescending(t => t.Date)
            .Take(limit)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Counts the transactions linked to this payee.
    /// </summary>
    public async Task<int> CountByPayeeAsync(
        PayeeId payeeId,
        string payeeDisplayName,
        CancellationToken cancellationToken = default)
    {
        return await _context.Transactions
            .Where(t => t.PayeeId == payeeId)
            .CountAsync(cancellationToken);
    }

    /// <summary>
    /// Returns every transaction linked to the given payee. No take limit.
    /// </summary>
    public async Task<IReadOnlyList<Transaction>> GetAllByPayeeAsync(
        PayeeId payeeId,
        CancellationToken cancellationToken = default)
    {
        return await _context.Transactions
            .Where(t => t.PayeeId == payeeId)
            .OrderByDescending(t => t.Date)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Gets transactions with a specific tag.
    /// </summary>
    /// <param name="tagId">The tag ID.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>List of transactions.</returns>
    public async Task<IReadOnlyList<Transaction>> GetByTagAsync(
        TagId tagId,
        CancellationToken cancellationToken = default)
    {
        // Get transaction IDs that have this tag
        var transactionIds = await _context.TransactionTags
            .Where(tt => tt.TagId == tagId.Value)
            .Select(tt => tt.TransactionId)
            .ToListAsync(cancellationToken);

        // This is a second round trip. The collected IDs are sent as a list parameter, and if no
        // transaction carries the tag, the list is empty and so is the result.
        return await _context.Transactions
            .Where(t => transactionIds.Contains(t.Id.Value))
            .OrderByDescending(t => t.Date)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Gets tag IDs for a transaction.
    /// </summary>
    public async Task<IReadOnlyList<TagId>> GetTagIdsAsync(
        TransactionId transactionId,
        CancellationToken cancellationToken = default)
    {
        // Wrapping in TagId happens in memory after ToListAsync, so the database query only
        // selects raw values.
        return (await _context.TransactionTags
            .Where(tt => tt.TransactionId == transactionId.Value)
            .Select(tt => tt.TagId)
            .ToListAsync(cancellationToken))
            .Select(g => TagId.From(g))
            .ToList();
    }

    /// <summary>
    /// Gets tag IDs for multiple transactions in a single query.
    /// </summary>
    /// <param name="transactionIds">The transaction IDs.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Dictionary mapping transaction ID to list of tag IDs.</returns>
    public async Task<IReadOnlyDictionary<Guid, List<Guid>>> GetTagIdsForTransactionsAsync(
        IEnumerable<Guid> transactionIds,
        CancellationToken cancellationToken = default)
    {
        // Single batched query — avoids N+1 when loading registers with 30+ transactions.
        var idList = transactionIds.ToList();
        // An empty input returns an empty dictionary without touching the database.
        if (idList.Count == 0)
            return new Dictionary<Guid, List<Guid>>();

        // Bulk lookup in batches of 1000 to keep the SQL `IN` clause
        // parameter count bounded.
        const int batchSize = 1000;
        // The capacity is only a starting size; a transaction can have several tags, so the list
        // may grow past it.
        var allRows = new List<(Guid TransactionId, Guid TagId)>(idList.Count);

        for (int i = 0; i < idList.Count; i += batchSize)
        {
            // Each pass queries at most batchSize IDs. For example, 2500 IDs run three queries of
            // 1000, 1000 and 500.
            var chunk = idList.Skip(i).Take(batchSize).ToArray();
            var rows = await _context.TransactionTags
                .Where(tt => chunk.Contains(tt.TransactionId))
                .Select(tt => new { tt.TransactionId, tt.TagId })
                .ToListAsync(cancellationToken);
            // If the input repeats an ID in different chunks, that ID's tag rows are fetched once
            // per chunk. Its list then holds the same tag more than once.
            allRows.AddRange(rows.Select(r => (r.TransactionId, r.TagId)));
        }

        // Transactions with no tags are absent from the dictionary rather than mapped to an empty
        // list, so callers must handle missing keys.
        return allRows
            .GroupBy(r => r.TransactionId)
            .ToDictionary(g => g.Key, g => g.Select(r => r.TagId).ToList());
    }
}
