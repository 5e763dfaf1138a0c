using Microsoft.EntityFrameworkCore;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Infrastructure.Data.Repositories {

    /// <summary>
    /// Repository for financial transactions.
    /// </summary>
    public partial class TransactionRepository: ITransactionRepository {

        /// <summary>
        /// Retrieves the most recent transaction date for the specified account, optionally considering only active transactions.
        /// </summary>
        /// <param name="accountId">The unique identifier of the account for which to find the latest transaction date.</param>
        /// <param name="activeOnly">If <see langword="true"/>, only active (neither cleared nor reconciled) transactions are considered; otherwise, all transactions
        /// are included.</param>
        /// <param name="cancellationToken">A token to monitor for cancellation requests. The operation will be canceled if the token is signaled.</param>
        /// <returns>The latest transaction date as a <see cref="DateTime"/> for the specified account, or <see langword="null"/>
        /// if no transactions are found.</returns>
        async Task<DateTime?> ITransactionRepository.GetLatestTransactionDateAsync(AccountId accountId, bool activeOnly, CancellationToken cancellationToken) {
            var query = _context.Transactions.Where(t => t.AccountId == accountId);
            if (activeOnly)
                query = query.Where(t => t.Status != TransactionStatus.Cleared && t.Status != TransactionStatus.Reconciled);
            // Casting to DateOnly? before FirstOrDefaultAsync makes an account with no matching
            // rows yield null rather than default(DateOnly), so the caller can tell "no
            // transactions" apart from the earliest possible date.
            var date = await query.OrderByDescending(t => t.Date).Select(t => (DateOnly?)t.Date).FirstOrDefaultAsync(cancellationToken);
            // The date carries no time, so it becomes midnight with an unspecified DateTimeKind;
            // for example 2024-03-15 becomes 2024-03-15 00:00:00.
            return date?.ToDateTime(TimeOnly.MinValue);
        }

        /// <summary>
        /// Asynchronously retrieves a list of transactions associated with the specified account identifier, ordered by
        /// date in descending order.
        /// </summary>
        /// <remarks>Only pending transactions are included in the result. The results are ordered by
        /// transaction date, with the most recent transactions first.</remarks>
        /// <param name="accountId">The unique identifier of the account for which to retrieve transactions.</param>
        /// <param name="cancellationToken">A token to monitor for cancellation requests. The operation will be canceled if the token is signaled.</param>
        /// <returns>A read-only list of transactions for the specified account, ordered by date in descending order.</returns>
        async Task<IReadOnlyList<Transaction>> ITransactionRepository.GetTransactionsAsync(AccountId accountId, CancellationToken cancellationToken) {
            // Only Pending transactions are returned. Transactions on the same date have no
            // tie-breaker, so their relative order is up to the database.
            return await _context.Transactions.Where(t => t.AccountId== accountId && t.Status == TransactionStatus.Pending).OrderByDescending(t => t.Date).ToListAsync(cancellationToken);
        }

        /// <summary>
        /// Calculates the cumulative variance between the expected and actual balances for the specified account over a
        /// given date range.
        /// </summary>
        /// <remarks>Reconciled and cleared transactions are excluded from the calculation.</remarks>
        /// <param name="accountId">The unique identifier of the account for which to calculate the historical balance variance.</param>
        /// <param name="startDate">The start date (inclusive) of the period over which to calculate the variance.</param>
        /// <param name="endDate">The end date (inclusive) of the period over which to calculate the variance.</param>
        /// <param name="cancellationToken">A token to monitor for cancellation requests. The operation will be canceled if the token is signaled.</param>
        /// <returns>The sum of transaction amounts within the specified date range, excluding reconciled and cleared transactions.</returns>
        async Task<decimal> ITransactionRepository.GetHistoricalBalanceVarianceAsync(AccountId accountId, DateOnly startDate, DateOnly endDate, CancellationToken cancellationToken) {
            // Both bounds are inclusive. If startDate is after endDate, nothing matches and the
            // sum is 0, which is also the result when no transactions fall in the range. Amounts
            // are summed with their stored sign, so entries of 100 and -40 give 60.
            return await _context.Transactions.Where(t => t.AccountId== accountId && t.Date >= startDate && t.Date <= endDate && t.Status != TransactionStatus.Reconciled && t.Status != TransactionStatus.Cleared).SumAsync(t => t.Amount.Amount, cancellationToken);
        }

        /// <summary>
        /// Retrieves a dictionary mapping transaction IDs to their associated tag IDs.
        /// </summary>
        /// <remarks>This method returns an empty dictionary if the input collection is empty. Transactions
        /// without associated tags will not be included in the result.</remarks>
        /// <param name="transactionIds">A collection of transaction IDs for which to retrieve associated tags. Cannot be null.</param>
        /// <param name="cancellationToken">A token to monitor for cancellation requests. The operation will be canceled if the token is signaled.</param>
        /// <returns>A read-only dictionary where each key is a transaction ID and each value is a list of tag IDs associated with
        /// that transaction. Returns an empty dictionary if no transactions are provided.</returns>
        async Task<IReadOnlyDictionary<Guid, List<Guid>>> ITransactionRepository.GetTagsForTransactionsAsync(IEnumerable<Guid> transactionIds, CancellationToken cancellationToken) {
            // The sequence is materialised once, so the count check and the query see the same IDs
            // and a lazy source is not enumerated twice.
            var idList = transactionIds.ToList();
            // Returning early skips a database round trip when there is nothing to look up.
            if (idList.Count == 0)
                return new Dictionary<Guid, List<Guid>>();

            // Contains on the materialised list becomes an IN clause over idList. Duplicate IDs in
            // the input do not duplicate rows.
            var rows = await _context.TransactionTags
                .Where(tt => idList.Contains(tt.TransactionId))
                .Select(tt => new { tt.TransactionId, tt.TagId })
                .ToListAsync(cancellationToken);

            // Grouping happens in memory after the fetch. Transaction IDs without any tag rows get
            // no key, so callers must treat a missing key as "no tags".
            return rows
                .GroupBy(r => r.TransactionId)
                .ToDictionary(g => g.Key, g => g.Select(r => r.TagId).ToList());
        }

        /// <summary>
        /// Asynchronously retrieves the count of transactions for each category.
        /// </summary>
        /// <description> This method queries the transaction repository to count how many transactions are associated
        /// with each category. It returns a dictionary mapping each category ID to the respective transaction
        /// count.</description>
        /// <param name="cancellationToken">A token to monitor for cancellation requests. The operation will be cancelled if the token is cancelled.</param>
        /// <returns>A task that represents the asynchronous operation. The task result contains a dictionary where the keys are
        /// category IDs and the values are the counts of transactions associated with each category.</returns>
        async Task<IReadOnlyDictionary<CategoryId, int>> ITransactionRepository.GetTransactionCountsPerCategoryAsync(CancellationToken cancellationToken) {
            // Uncategorised transactions are filtered out before grouping, so they are never
            // counted and null never becomes a key. The counts cover every account.
            var rows = await _context.Transactions
                .Where(t => t.CategoryId != null)
                .GroupBy(t => t.CategoryId!)
                .Select(g => new { CategoryId = g.Key, Count = g.Count() })
                .ToListAsync(cancellationToken);

            // Each category ID appears once after the grouping, so ToDictionary will not hit a
            // duplicate key.
            return rows.ToDictionary(
                r => r.CategoryId,
                r => r.Count);
        }
    }
}
