/*
 * Stands in for the transaction store by satisfying the repository interface with no state and no
 * storage. Every query returns an already-completed task holding an empty list, an empty
 * dictionary, null, zero or false, and every write returns a completed task and keeps nothing. A
 * transaction passed to a write is therefore never seen by a later read. No method reads its
 * arguments, so null, out-of-range or contradictory input never raises an error, and a cancelled
 * token still yields a completed task rather than a cancelled one.
 */
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Banking;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Infrastructure.Data.Repositories.Null;

/// <summary>
/// No-op transaction repository: all reads return empty results and all writes do nothing.
/// </summary>
public class NullTransactionRepository : ITransactionRepository
{
    // ── Reads (all return empty/null) ─────────────────────────────────────────

    public Task<IReadOnlyList<Transaction>> GetAllAsync(int limit = 1000, bool activeOnly = true, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<Transaction>>(Array.Empty<Transaction>());

    /// <summary>
    /// Always zero, whatever activeOnly is, which matches the empty list that the listing reads
    /// return.
    /// </summary>
    public Task<int> GetTotalCountAsync(bool activeOnly = true, CancellationToken cancellationToken = default)
        => Task.FromResult(0);

    /// <summary>
    /// Null is the only result, even for an id just passed to the add method, because nothing is
    /// stored between calls.
    /// </summary>
    public Task<Transaction?> GetByIdAsync(TransactionId id, CancellationToken cancellationToken = default)
        => Task.FromResult<Transaction?>(null);

    /// <summary>
    /// Returns null just as the plain id lookup does, so callers never get a transaction with or
    /// without its splits.
    /// </summary>
    public Task<Transaction?> GetByIdWithSplitsAsync(TransactionId id, CancellationToken cancellationToken = default)
        => Task.FromResult<Transaction?>(null);

    /// <summary>
    /// The dates are never compared, so a start after the end gives the same empty list as a valid
    /// range.
    /// </summary>
    public Task<IReadOnlyList<Transaction>> GetByDateRangeAsync(DateOnly startDate, DateOnly endDate, bool activeOnly = true, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<Transaction>>(Array.Empty<Transaction>());

    /// <summary>
    /// Empty for any account and range, since the arguments are not read.
    /// </summary>
    public Task<IReadOnlyList<Transaction>> GetByAccountAndDateRangeAsync(AccountId accountId, DateOnly startDate, DateOnly endDate, bool activeOnly = true, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<Transaction>>(Array.Empty<Transaction>());

    /// <summary>
    /// None of the nullable filters is evaluated, so conflicting flags such as incomeOnly and
    /// expenseOnly both true, or minAmount above maxAmount, return the same empty list without
    /// error.
    /// </summary>
    public Task<IReadOnlyList<Transaction>> GetByAccountFilteredAsync(
        AccountId accountId,
        DateOnly? startDate = null, DateOnly? endDate = null,
        bool? uncategorizedOnly = null, bool? hasAISuggestion = null,
        bool? incomeOnly = null, bool? expenseOnly = null,
        decimal? minAmount = null, decimal? maxAmount = null,
        string? categoryMethod = null, TransactionStatus? status = null,
        bool activeOnly = true, int limit = int.MaxValue,
        CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<Transaction>>(Array.Empty<Transaction>());

    /// <summary>
    /// Behaves like the per-account filtered read without an account, and ignores every filter and
    /// the limit.
    /// </summary>
    public Task<IReadOnlyList<Transaction>> GetAllFilteredAsync(
        DateOnly? startDate = null, DateOnly? endDate = null,
        bool? uncategorizedOnly = null, bool? hasAISuggestion = null,
        bool? incomeOnly = null, bool? expenseOnly = null,
        decimal? minAmount = null, decimal? maxAmount = null,
        string? categoryMethod = null, TransactionStatus? status = null,
        bool activeOnly = true, int limit = int.MaxValue,
        CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<Transaction>>(Array.Empty<Transaction>());

    /// <summary>
    /// Each listing read returns the shared empty array from Array.Empty, so the returned instance
    /// is the same object across calls.
    /// </summary>
    public Task<IReadOnlyList<Transaction>> GetByAccountAsync(AccountId accountId, bool activeOnly = true, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<Transaction>>(Array.Empty<Transaction>());

    /// <summary>
    /// The limit is ignored, so zero or a negative value returns the same empty list.
    /// </summary>
    public Task<IReadOnlyList<Transaction>> GetUncategorizedAsync(AccountId accountId, int limit = 100, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<Transaction>>(Array.Empty<Transaction>());

    /// <summary>
    /// Empty whatever the account, so no transaction is ever reported as pending.
    /// </summary>
    public Task<IReadOnlyList<Transaction>> GetPendingAsync(AccountId accountId, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<Transaction>>(Array.Empty<Transaction>());

    /// <summary>
    /// Empty as well, so an account has neither pending nor cleared transactions.
    /// </summary>
    public Task<IReadOnlyList<Transaction>> GetClearedAsync(AccountId accountId, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<Transaction>>(Array.Empty<Transaction>());

    /// <summary>
    /// Empty for any category, with or without a date range.
    /// </summary>
    public Task<IReadOnlyList<Transaction>> GetByCategoryAsync(CategoryId categoryId, DateOnly? startDate = null, DateOnly? endDate = null, bool activeOnly = true, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<Transaction>>(Array.Empty<Transaction>());

    /// <summary>
    /// Empty for any payee and limit.
    /// </summary>
    public Task<IReadOnlyList<Transaction>> GetByPayeeAsync(PayeeId payeeId, int limit = 100, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<Transaction>>(Array.Empty<Transaction>());

    /// <summary>
    /// Returns zero without looking at the id or the display name, so a null or empty name is
    /// accepted.
    /// </summary>
    public Task<int> CountByPayeeAsync(PayeeId payeeId, string payeeDisplayName, CancellationToken cancellationToken = default)
        => Task.FromResult(0);

    /// <summary>
    /// Same empty result as the limited payee read; the absence of a limit changes nothing here.
    /// </summary>
    public Task<IReadOnlyList<Transaction>> GetAllByPayeeAsync(PayeeId payeeId, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<Transaction>>(Array.Empty<Transaction>());

    /// <summary>
    /// Empty for any tag.
    /// </summary>
    public Task<IReadOnlyList<Transaction>> GetByTagAsync(TagId tagId, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<Transaction>>(Array.Empty<Transaction>());

    /// <summary>
    /// Empty tag list, which agrees with the tag sync below keeping nothing.
    /// </summary>
    public Task<IReadOnlyList<TagId>> GetTagIdsAsync(TransactionId transactionId, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<TagId>>(Array.Empty<TagId>());

    /// <summary>
    /// Builds a new empty dictionary on each call instead of sharing one. The id sequence is never
    /// enumerated, so passing null or a lazily built sequence has no effect and raises nothing.
    /// </summary>
    public Task<IReadOnlyDictionary<Guid, List<Guid>>> GetTagIdsForTransactionsAsync(IEnumerable<Guid> transactionIds, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyDictionary<Guid, List<Guid>>>(new Dictionary<Guid, List<Guid>>());

    /// <summary>
    /// Keeps no tag links, so a later tag read still returns an empty list even after a sync with
    /// several tag ids.
    /// </summary>
    public Task SyncTagsAsync(TransactionId transactionId, IReadOnlyList<TagId> desiredTagIds, CancellationToken cancellationToken = default)
        => Task.CompletedTask;

    /// <summary>
    /// Completes immediately, since no tag links exist to remove.
    /// </summary>
    public Task RemoveTagFromAllTransactionsAsync(TagId tagId, CancellationToken cancellationToken = default)
        => Task.CompletedTask;

    /// <summary>
    /// Null for every id, so no transaction ever has a transfer counterpart.
    /// </summary>
    public Task<Transaction?> GetTransferPairAsync(TransactionId transactionId, CancellationToken cancellationToken = default)
        => Task.FromResult<Transaction?>(null);

    /// <summary>
    /// The search term is not inspected, so an empty or null term gives the same empty list.
    /// </summary>
    public Task<IReadOnlyList<Transaction>> SearchByPayeeNameAsync(string searchTerm, AccountId? accountId = null, int limit = 50, bool activeOnly = true, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<Transaction>>(Array.Empty<Transaction>());

    /// <summary>
    /// Same as the payee-name search, with the limit of 500 ignored.
    /// </summary>
    public Task<IReadOnlyList<Transaction>> SearchByTextAsync(string searchTerm, AccountId? accountId = null, int limit = 500, bool activeOnly = true, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<Transaction>>(Array.Empty<Transaction>());

    /// <summary>
    /// Null means no duplicate was found, for any combination of account, date, amount and payee
    /// name.
    /// </summary>
    public Task<Transaction?> FindDuplicateAsync(AccountId accountId, DateOnly date, decimal amount, string payeeName, CancellationToken cancellationToken = default)
        => Task.FromResult<Transaction?>(null);

    /// <summary>
    /// Null for every import id, so no imported row is ever matched.
    /// </summary>
    public Task<Transaction?> FindByImportIdAsync(AccountId accountId, string importId, CancellationToken cancellationToken = default)
        => Task.FromResult<Transaction?>(null);

    // ── Writes (all no-ops) ───────────────────────────────────────────────────

    public Task AddAsync(Transaction transaction, CancellationToken cancellationToken = default)
        => Task.CompletedTask;

    /// <summary>
    /// The sequence is never enumerated, so deferred work inside it never runs.
    /// </summary>
    public Task AddRangeAsync(IEnumerable<Transaction> transactions, CancellationToken cancellationToken = default)
        => Task.CompletedTask;

    /// <summary>
    /// Nothing changes; a later read still returns null or an empty list.
    /// </summary>
    public Task UpdateAsync(Transaction transaction, CancellationToken cancellationToken = default)
        => Task.CompletedTask;

    /// <summary>
    /// Completes without effect, which matches the reads, where nothing is ever present to delete.
    /// </summary>
    public Task DeleteAsync(Transaction transaction, CancellationToken cancellationToken = default)
        => Task.CompletedTask;

    // ── Other queries (return empty/zero/null/false) ──────────────────────────

    public Task<int> GetCountByAccountAsync(AccountId accountId, bool activeOnly = true, CancellationToken cancellationToken = default)
        => Task.FromResult(0);

    /// <summary>
    /// Null here stands for an account with no transactions, which fits the zero count returned
    /// just above.
    /// </summary>
    public Task<DateTime?> GetLastTransactionDateByAccountAsync(AccountId accountId, bool activeOnly = true, CancellationToken cancellationToken = default)
        => Task.FromResult<DateTime?>(null);

    /// <summary>
    /// Returns decimal.Zero, the sum over an empty set, whatever the account or dates.
    /// </summary>
    public Task<decimal> GetSumByAccountAndDateRangeAsync(AccountId accountId, DateOnly startDate, DateOnly endDate, CancellationToken cancellationToken = default)
        => Task.FromResult(decimal.Zero);

    /// <summary>
    /// The given ids are never enumerated and the result is always empty, so none of them is
    /// reported as already existing.
    /// </summary>
    public Task<IReadOnlyList<string>> GetExistingImportIdsAsync(AccountId accountId, IEnumerable<string> importIds, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<string>>(Array.Empty<string>());

    /// <summary>
    /// Empty regardless of which of the three name forms are supplied and of maxResults.
    /// </summary>
    public Task<IReadOnlyList<Transaction>> FindCategorizedByPayeeAsync(string normalizedPayeeName, string? aliasResolvedName = null, string? normalizedDisplayName = null, int maxResults = 20, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<Transaction>>(Array.Empty<Transaction>());

    /// <summary>
    /// Empty; the exclusion id has nothing to exclude.
    /// </summary>
    public Task<IReadOnlyList<Transaction>> FindBySimilarPayeeAsync(string normalizedPayeePattern, TransactionId? excludeTransactionId = null, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<Transaction>>(Array.Empty<Transaction>());

    /// <summary>
    /// Zero, consistent with the empty similar-payee list above.
    /// </summary>
    public Task<int> CountSimilarPayeesAsync(string normalizedPayeePattern, TransactionId? excludeTransactionId = null, CancellationToken cancellationToken = default)
        => Task.FromResult(0);

    /// <summary>
    /// Null for any tolerance, including zero or a negative number of days.
    /// </summary>
    public Task<Transaction?> FindMatchingTransferAsync(AccountId accountId, decimal amount, DateOnly date, int dateToleranceDays = 3, CancellationToken cancellationToken = default)
        => Task.FromResult<Transaction?>(null);

    /// <summary>
    /// Empty candidate list, ignoring the amount, source date, exclusion and the 7-day default
    /// tolerance.
    /// </summary>
    public Task<IReadOnlyList<Transaction>> FindTransferMatchCandidatesAsync(AccountId targetAccountId, decimal absoluteAmount, DateOnly sourceDate, TransactionId? excludeTransactionId = null, int dateToleranceDays = 7, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<Transaction>>(Array.Empty<Transaction>());

    /// <summary>
    /// Empty for any window; with the 5-day default nothing is ever flagged.
    /// </summary>
    public Task<IReadOnlyList<Transaction>> FindPotentialDuplicatesAsync(AccountId accountId, decimal amount, DateOnly date, TransactionId? excludeTransactionId = null, int dateToleranceDays = 5, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<Transaction>>(Array.Empty<Transaction>());

    /// <summary>
    /// Empty for every status value.
    /// </summary>
    public Task<IReadOnlyList<Transaction>> GetByStatusAsync(TransactionStatus status, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<Transaction>>(Array.Empty<Transaction>());

    /// <summary>
    /// Empty for any account.
    /// </summary>
    public Task<IReadOnlyList<Transaction>> GetDownloadedForAccountAsync(AccountId accountId, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<Transaction>>(Array.Empty<Transaction>());

    /// <summary>
    /// Null for any linked account and external id.
    /// </summary>
    public Task<Transaction?> GetByExternalIdAsync(LinkedBankAccountId linkedAccountId, string externalId, CancellationToken cancellationToken = default)
        => Task.FromResult<Transaction?>(null);

    /// <summary>
    /// False, which agrees with the null lookup just above.
    /// </summary>
    public Task<bool> ExistsWithExternalIdAsync(LinkedBankAccountId linkedAccountId, string externalId, CancellationToken cancellationToken = default)
        => Task.FromResult(false);

    /// <summary>
    /// False for any account, mirroring the linked-account check.
    /// </summary>
    public Task<bool> ExistsWithExternalIdByAccountAsync(AccountId accountId, string externalId, CancellationToken cancellationToken = default)
        => Task.FromResult(false);

    /// <summary>
    /// New empty dictionary on each call, so no category has a count.
    /// </summary>
    public Task<IReadOnlyDictionary<CategoryId, int>> GetTransactionCountsByCategoryAsync(CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyDictionary<CategoryId, int>>(new Dictionary<CategoryId, int>());

    /// <summary>
    /// The asOf date is ignored and no category gets an aggregate.
    /// </summary>
    public Task<IReadOnlyDictionary<CategoryId, CategoryAmountAggregate>> GetCategoryAmountAggregatesAsync(DateOnly asOf, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyDictionary<CategoryId, CategoryAmountAggregate>>(new Dictionary<CategoryId, CategoryAmountAggregate>());

    /// <summary>
    /// Empty list, the same shared instance as the other listing reads.
    /// </summary>
    public Task<IReadOnlyList<Transaction>> GetActiveNonSplitAsync(CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<Transaction>>(Array.Empty<Transaction>());
}
