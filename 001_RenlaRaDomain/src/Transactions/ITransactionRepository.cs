using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Banking;

namespace RenlaRa.Domain.Transactions;

/// <summary>
/// Repository interface for Transaction aggregate
/// </summary>
public interface ITransactionRepository
{
    // ===== Queries =====

    /// <summary>
    /// Gets all transactions for a limited time window (default last 90 days), ordered by date descending.
    /// Use GetAllFilteredAsync with explicit dates for historical data.
    /// </summary>
    Task<IReadOnlyList<Transaction>> GetAllAsync(int limit = 1000, bool activeOnly = true, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the total count of active transactions (for "showing X of Y" display)
    /// </summary>
    Task<int> GetTotalCountAsync(bool activeOnly = true, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets a transaction by ID
    /// </summary>
    Task<Transaction?> GetByIdAsync(TransactionId id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets a transaction by ID including splits
    /// </summary>
    Task<Transaction?> GetByIdWithSplitsAsync(TransactionId id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets transactions by date range
    /// </summary>
    Task<IReadOnlyList<Transaction>> GetByDateRangeAsync(DateOnly startDate, DateOnly endDate, bool activeOnly = true, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets transactions for a specific account and date range
    /// </summary>
    Task<IReadOnlyList<Transaction>> GetByAccountAndDateRangeAsync(AccountId accountId, DateOnly startDate, DateOnly endDate, bool activeOnly = true, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets transactions for a specific account with optional filters applied at the database level
    /// </summary>
    Task<IReadOnlyList<Transaction>> GetByAccountFilteredAsync(
        AccountId accountId,
        DateOnly? startDate = null,
        DateOnly? endDate = null,
        bool? uncategorizedOnly = null,
        bool? hasAISuggestion = null,
        bool? incomeOnly = null,
        bool? expenseOnly = null,
        decimal? minAmount = null,
        decimal? maxAmount = null,
        string? categoryMethod = null,
        TransactionStatus? status = null,
        bool activeOnly = true,
        int limit = int.MaxValue,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets transactions across all accounts with optional filters applied at the database level
    /// </summary>
    Task<IReadOnlyList<Transaction>> GetAllFilteredAsync(
        DateOnly? startDate = null,
        DateOnly? endDate = null,
        bool? uncategorizedOnly = null,
        bool? hasAISuggestion = null,
        bool? incomeOnly = null,
        bool? expenseOnly = null,
        decimal? minAmount = null,
        decimal? maxAmount = null,
        string? categoryMethod = null,
        TransactionStatus? status = null,
        bool activeOnly = true,
        int limit = int.MaxValue,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets all transactions for an account
    /// </summary>
    Task<IReadOnlyList<Transaction>> GetByAccountAsync(AccountId accountId, bool activeOnly = true, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets uncategorized transactions for an account
    /// </summary>
    Task<IReadOnlyList<Transaction>> GetUncategorizedAsync(AccountId accountId, int limit = 100, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets pending (not cleared/reconciled) transactions
    /// </summary>
    Task<IReadOnlyList<Transaction>> GetPendingAsync(AccountId accountId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets cleared transactions awaiting reconciliation
    /// </summary>
    Task<IReadOnlyList<Transaction>> GetClearedAsync(AccountId accountId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets transactions for reporting (by category)
    /// </summary>
    Task<IReadOnlyList<Transaction>> GetByCategoryAsync(CategoryId? categoryId, DateOnly? startDate = null, DateOnly? endDate = null, bool activeOnly = true, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets transactions for a specific payee
    /// </summary>
    Task<IReadOnlyList<Transaction>> GetByPayeeAsync(PayeeId payeeId, int limit = 100, CancellationToken cancellationToken = default);

    /// <summary>
    /// Counts transactions for a specific payee without loading all records.
    /// Checks both the canonical PayeeId FK and the denormalized PayeeName string for backward compatibility.
    /// </summary>
    /// <remarks>
    /// Used before payee deletion to determine if the safe path (count &gt;= 3, clear PayeeId) is
    /// applicable vs. the destructive path (count &lt; 3, string-based delete with user warning).
    /// </remarks>
    Task<int> CountByPayeeAsync(PayeeId payeeId, string payeeDisplayName, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets all transactions for a specific payee without a limit (for deletion cleanup)
    /// </summary>
    Task<IReadOnlyList<Transaction>> GetAllByPayeeAsync(PayeeId payeeId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets transactions that have a specific tag
    /// </summary>
    Task<IReadOnlyList<Transaction>> GetByTagAsync(TagId tagId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the tag IDs associated with a transaction (from the junction table)
    /// </summary>
    Task<IReadOnlyList<TagId>> GetTagIdsAsync(TransactionId transactionId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets tag IDs for many transactions at once. Returns a dictionary keyed by Guid
    /// for direct lookup from Excel export (avoids N+1 query pattern).
    /// </summary>
    Task<IReadOnlyDictionary<Guid, List<Guid>>> GetTagIdsForTransactionsAsync(IEnumerable<Guid> transactionIds, CancellationToken cancellationToken = default);

    /// <summary>
    /// Syncs the transaction_tags junction table to match the desired tag set.
    /// Deletes all existing rows for the transaction, inserts the desired ones, and updates Tags text.
    /// </summary>
    Task SyncTagsAsync(TransactionId transactionId, IReadOnlyList<TagId> desiredTagIds, CancellationToken cancellationToken = default);

    /// <summary>
    /// Removes a tag from all transactions (deletes junction rows, updates Tags text)
    /// </summary>
    Task RemoveTagFromAllTransactionsAsync(TagId tagId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the paired transaction for a transfer (if this is a transfer)
    /// </summary>
    Task<Transaction?> GetTransferPairAsync(TransactionId transactionId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Searches for transactions by payee name or display name (contains match)
    /// </summary>
    Task<IReadOnlyList<Transaction>> SearchByPayeeNameAsync(string searchTerm, AccountId? accountId = null, int limit = 50, bool activeOnly = true, CancellationToken cancellationToken = default);

    /// <summary>
    /// Searches for transactions by text across description, payee name, display name, and memo fields
    /// </summary>
    Task<IReadOnlyList<Transaction>> SearchByTextAsync(string searchTerm, AccountId? accountId = null, int limit = 500, bool activeOnly = true, CancellationToken cancellationToken = default);

    /// <summary>
    /// Finds a potential duplicate transaction by date, amount, and payee
    /// </summary>
    Task<Transaction?> FindDuplicateAsync(AccountId accountId, DateOnly date, decimal amount, string payeeName, CancellationToken cancellationToken = default);

    /// <summary>
    /// Finds a transaction by import ID for specific account (preferred for AI import pipeline)
    /// </summary>
    Task<Transaction?> FindByImportIdAsync(AccountId accountId, string importId, CancellationToken cancellationToken = default);

    // ===== Commands =====

    /// <summary>
    /// Adds a new transaction
    /// </summary>
    Task AddAsync(Transaction transaction, CancellationToken cancellationToken = default);

    /// <summary>
    /// Adds multiple transactions (bulk import).
    /// Uses PortableExternalId to skip already-imported transactions.
    /// </summary>
    Task AddRangeAsync(IEnumerable<Transaction> transactions, CancellationToken cancellationToken = default);

    /// <summary>
    /// Updates an existing transaction
    /// </summary>
    Task UpdateAsync(Transaction transaction, CancellationToken cancellationToken = default);

    /// <summary>
    /// Deletes a transaction
    /// </summary>
    Task DeleteAsync(Transaction transaction, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets statistics for an account
    /// </summary>
    Task<int> GetCountByAccountAsync(AccountId accountId, bool activeOnly = true, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the date of the most recent transaction for an account
    /// </summary>
    Task<DateTime?> GetLastTransactionDateByAccountAsync(AccountId accountId, bool activeOnly = true, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the sum of transaction amounts for an account within a date range.
    /// Uses SQL SUM() aggregate — avoids loading entity objects for statistics queries.
    /// </summary>
    Task<decimal> GetSumByAccountAndDateRangeAsync(AccountId accountId, DateOnly startDate, DateOnly endDate, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets existing import IDs for an account (for deduplication).
    /// Returns the subset of import IDs that already exist in the database.
    /// </summary>
    Task<IReadOnlyList<string>> GetExistingImportIdsAsync(AccountId accountId, IEnumerable<string> importIds, CancellationToken cancellationToken = default);

    // ===== Duplicate Detection =====

    /// <summary>
    /// Finds categorized transactions with payee names similar to the given normalized name
    /// </summary>
    /// <param name="aliasResolvedName">Normalized alias-resolved name (previously NormalizeName of display name). Maps to NormalizedAliasResolvedName column.</param>
    /// <param name="normalizedDisplayName">Normalized display name (previously NormalizeName of alias+display). Maps to NormalizedDisplayName column.</param>
    Task<IReadOnlyList<Transaction>> FindCategorizedByPayeeAsync(
        string normalizedPayeeName,
        string? aliasResolvedName = null,
        string? normalizedDisplayName = null,
        int maxResults = 20,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Finds transactions with similar payee names by matching the normalized payee text.
    /// </summary>
    Task<IReadOnlyList<Transaction>> FindBySimilarPayeeAsync(
        string normalizedPayeePattern,
        TransactionId? excludeTransactionId = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Counts transactions with similar payee names (efficient COUNT query for thresholds)
    /// Matches against the proper {PayeeText}_{Amount} normalized format.
    /// </summary>
    Task<int> CountSimilarPayeesAsync(
        string normalizedPayeePattern,
        TransactionId? excludeTransactionId = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Finds a matching transfer transaction in target account by amount and date.
    /// Used to detect when a transfer has already been recorded from the other account.
    /// </summary>
    /// <param name="accountId">Target account to search in</param>
    /// <param name="amount">Expected transfer amount (positive value, will be negated for search)</param>
    /// <param name="date">Transaction date to match (with tolerance)</param>
    /// <param name="dateToleranceDays">Days of tolerance for date matching (default 3)</param>
    /// <returns>Matching transaction if found</returns>
    Task<Transaction?> FindMatchingTransferAsync(
        AccountId accountId,
        decimal amount,
        DateOnly date,
        int dateToleranceDays = 3,
        CancellationToken cancellationToken = default);


    /// <summary>
    /// Finds ALL candidate transactions in target account that could match a transfer.
    /// Used to detect fake transfers (wrong account pairing) vs real matches.
    /// </summary>
    Task<IReadOnlyList<Transaction>> FindTransferMatchCandidatesAsync(
        AccountId targetAccountId,
        decimal absoluteAmount,
        DateOnly sourceDate,
        TransactionId? excludeTransactionId = null,
        int dateToleranceDays = 7,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Finds transactions that might be duplicates (same amount, date close, same payee)
    /// </summary>
    Task<IReadOnlyList<Transaction>> FindPotentialDuplicatesAsync(
        AccountId accountId,
        decimal amount,
        DateOnly date,
        TransactionId? excludeTransactionId = null,
        int dateToleranceDays = 5,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets transactions by status (for validation)
    /// </summary>
    Task<IReadOnlyList<Transaction>> GetByStatusAsync(TransactionStatus status, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets all downloaded transactions that need categorization
    /// </summary>
    Task<IReadOnlyList<Transaction>> GetDownloadedForAccountAsync(AccountId accountId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets a transaction by its external ID for a specific linked account
    /// </summary>
    Task<Transaction?> GetByExternalIdAsync(LinkedBankAccountId linkedAccountId, string externalId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Checks if a transaction with the given external ID already exists for the linked account
    /// </summary>
    Task<bool> ExistsWithExternalIdAsync(LinkedBankAccountId linkedAccountId, string externalId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Checks if a transaction with the given external ID already exists for an account
    /// </summary>
    Task<bool> ExistsWithExternalIdByAccountAsync(AccountId accountId, string externalId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets transaction counts grouped by category across all accounts.
    /// Returns a dictionary of CategoryId → transaction count.
    /// </summary>
    Task<IReadOnlyDictionary<CategoryId, int>> GetTransactionCountsByCategoryAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets spending totals per category for a given date, broken down by transaction amount sign.
    /// Used for budget progress calculation without loading full entity objects.
    /// </summary>
    Task<IReadOnlyDictionary<CategoryId, CategoryAmountAggregate>> GetCategoryAmountAggregatesAsync(DateOnly asOf, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets all active, non-reconciled, non-split, non-void transactions with amount != 0
    /// that match scheduled transaction query parameters.
    /// </summary>
    Task<IReadOnlyList<Transaction>> GetActiveNonSplitAsync(CancellationToken cancellationToken = default);
}
