/*
 * Implements IPendingBankTransactionRepository with no store behind it. Every query returns null,
 * an empty sequence, zero or a tuple of zeros. ExistsAsync is false and writes complete without
 * effect. Because no transaction is kept, a transaction added and then checked with ExistsAsync or
 * GetExistingExternalIdsAsync still appears new. The count and amount methods therefore agree with
 * the empty lists the other methods return.
 */
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Banking;

namespace RenlaRa.Infrastructure.Data.Repositories.Null;

public class NullPendingBankTransactionRepository : IPendingBankTransactionRepository
{
    public Task<PendingBankTransaction?> GetByIdAsync(PendingBankTransactionId id, CancellationToken ct = default) => Task.FromResult<PendingBankTransaction?>(null);
    public Task<IEnumerable<PendingBankTransaction>> GetAllAsync(CancellationToken ct = default) => Task.FromResult(Enumerable.Empty<PendingBankTransaction>());
    public Task AddAsync(PendingBankTransaction entity, CancellationToken ct = default) => Task.CompletedTask;
    public Task AddRangeAsync(IEnumerable<PendingBankTransaction> entities, CancellationToken ct = default) => Task.CompletedTask;
    public Task UpdateAsync(PendingBankTransaction entity, CancellationToken ct = default) => Task.CompletedTask;
    public Task DeleteAsync(PendingBankTransaction entity, CancellationToken ct = default) => Task.CompletedTask;
    /// <summary>
    /// False for every linkedAccountId and externalTransactionId pair, even one just passed to
    /// AddAsync.
    /// </summary>
    public Task<bool> ExistsAsync(LinkedBankAccountId linkedAccountId, string externalTransactionId, CancellationToken ct = default) => Task.FromResult(false);
    /// <summary>
    /// The optional status filter is ignored, so null and any specific status give the same empty
    /// result.
    /// </summary>
    public Task<IEnumerable<PendingBankTransaction>> GetByAccountAsync(AccountId accountId, PendingTransactionStatus? status = null, CancellationToken ct = default) => Task.FromResult(Enumerable.Empty<PendingBankTransaction>());
    public Task<IEnumerable<PendingBankTransaction>> GetByLinkedAccountAsync(LinkedBankAccountId linkedAccountId, PendingTransactionStatus? status = null, CancellationToken ct = default) => Task.FromResult(Enumerable.Empty<PendingBankTransaction>());
    public Task<IEnumerable<PendingBankTransaction>> GetForReviewAsync(AccountId? accountId = null, CancellationToken ct = default) => Task.FromResult(Enumerable.Empty<PendingBankTransaction>());
    /// <summary>
    /// Zero for every status, matching the empty GetByAccountAsync result.
    /// </summary>
    public Task<int> GetCountByStatusAsync(AccountId accountId, PendingTransactionStatus status, CancellationToken ct = default) => Task.FromResult(0);
    /// <summary>
    /// The tuple is (0, 0, 0) in the order forReview, matched, excluded, so all three counts agree
    /// with the other zero results.
    /// </summary>
    public Task<(int forReview, int matched, int excluded)> GetStatusCountsAsync(AccountId accountId, CancellationToken ct = default) => Task.FromResult((0, 0, 0));
    /// <summary>
    /// 0m, the decimal zero, since no transaction awaits review.
    /// </summary>
    public Task<decimal> GetForReviewAmountAsync(AccountId accountId, CancellationToken ct = default) => Task.FromResult(0m);
    /// <summary>
    /// Returns no ids whatever externalIds holds. Every id passed in therefore appears not to exist
    /// yet, and the input sequence is never enumerated.
    /// </summary>
    public Task<IEnumerable<string>> GetExistingExternalIdsAsync(LinkedBankAccountId linkedAccountId, IEnumerable<string> externalIds, CancellationToken ct = default) => Task.FromResult(Enumerable.Empty<string>());
    /// <summary>
    /// startDate and endDate are not compared, so a reversed range is accepted and still yields an
    /// empty sequence.
    /// </summary>
    public Task<IEnumerable<PendingBankTransaction>> GetByDateRangeAsync(AccountId accountId, DateTime startDate, DateTime endDate, CancellationToken ct = default) => Task.FromResult(Enumerable.Empty<PendingBankTransaction>());
}
