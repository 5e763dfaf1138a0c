/*
 * Declares storage for PendingBankTransaction rows awaiting review. New rows start as ForReview
 * and leave it through MatchWithExisting, AcceptAsNew or Exclude, which the status filters and
 * counts here reflect.
 */
using RenlaRa.Domain.Accounts;

namespace RenlaRa.Domain.Banking;

public interface IPendingBankTransactionRepository
{
    Task<PendingBankTransaction?> GetByIdAsync(PendingBankTransactionId id, CancellationToken ct = default);
    Task<IEnumerable<PendingBankTransaction>> GetAllAsync(CancellationToken ct = default);
    Task AddAsync(PendingBankTransaction entity, CancellationToken ct = default);
    Task AddRangeAsync(IEnumerable<PendingBankTransaction> entities, CancellationToken ct = default);
    Task UpdateAsync(PendingBankTransaction entity, CancellationToken ct = default);
    Task DeleteAsync(PendingBankTransaction entity, CancellationToken ct = default);
    /// <summary>
    /// Duplicate checks key on linked account plus external ID; GetExistingExternalIdsAsync below
    /// is the batch form that takes many external IDs at once.
    /// </summary>
    Task<bool> ExistsAsync(LinkedBankAccountId linkedAccountId, string externalTransactionId, CancellationToken ct = default);
    Task<IEnumerable<PendingBankTransaction>> GetByAccountAsync(AccountId accountId, PendingTransactionStatus? status = null, CancellationToken ct = default);
    Task<IEnumerable<PendingBankTransaction>> GetByLinkedAccountAsync(LinkedBankAccountId linkedAccountId, PendingTransactionStatus? status = null, CancellationToken ct = default);
    Task<IEnumerable<PendingBankTransaction>> GetForReviewAsync(AccountId? accountId = null, CancellationToken ct = default);
    Task<int> GetCountByStatusAsync(AccountId accountId, PendingTransactionStatus status, CancellationToken ct = default);
    /// <summary>
    /// The tuple has slots for ForReview, Matched and Excluded only; Accepted rows have no slot in
    /// it.
    /// </summary>
    Task<(int forReview, int matched, int excluded)> GetStatusCountsAsync(AccountId accountId, CancellationToken ct = default);
    Task<decimal> GetForReviewAmountAsync(AccountId accountId, CancellationToken ct = default);
    Task<IEnumerable<string>> GetExistingExternalIdsAsync(LinkedBankAccountId linkedAccountId, IEnumerable<string> externalIds, CancellationToken ct = default);
    /// <summary>
    /// PostedDate is a DateTime, and this range takes DateTime bounds to match it.
    /// </summary>
    Task<IEnumerable<PendingBankTransaction>> GetByDateRangeAsync(AccountId accountId, DateTime startDate, DateTime endDate, CancellationToken ct = default);
}
