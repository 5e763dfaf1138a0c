/*
 * Declares asynchronous storage for TransferLink entities, each pairing an outgoing and an
 * incoming transaction across two accounts. Reads filter by transaction, account, account pair,
 * date range and the Pending, Confirmed or Rejected status, with sets of transaction IDs for quick
 * membership checks.
 */
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Domain.Banking;

public interface ITransferLinkRepository
{
    Task<TransferLink?> GetByIdAsync(TransferLinkId id, CancellationToken ct = default);
    Task<IEnumerable<TransferLink>> GetAllAsync(CancellationToken ct = default);
    Task AddAsync(TransferLink entity, CancellationToken ct = default);
    Task AddRangeAsync(IEnumerable<TransferLink> entities, CancellationToken ct = default);
    Task UpdateAsync(TransferLink entity, CancellationToken ct = default);
    Task DeleteAsync(TransferLink entity, CancellationToken ct = default);
    Task<TransferLink?> GetByTransactionIdAsync(TransactionId transactionId, CancellationToken ct = default);
    Task<IEnumerable<TransferLink>> GetByAccountAsync(AccountId accountId, CancellationToken ct = default);
    Task<IEnumerable<TransferLink>> GetConfirmedAsync(CancellationToken ct = default);
    /// <summary>
    /// Confirm and Reject on TransferLink carry no status check, so a link can move between
    /// Confirmed and Rejected; only Confirm stamps ConfirmedAt.
    /// </summary>
    Task<IEnumerable<TransferLink>> GetConfirmedAsync(AccountId accountId, CancellationToken ct = default);
    Task<IEnumerable<TransferLink>> GetPendingAsync(CancellationToken ct = default);
    Task<IEnumerable<TransferLink>> GetPendingAsync(AccountId accountId, CancellationToken ct = default);
    /// <summary>
    /// ConfidenceScore runs 0 to 100 and is null until SetMatchDetails runs; the default threshold
    /// of 90 sits near the top of that range.
    /// </summary>
    Task<IEnumerable<TransferLink>> GetAutoConfirmCandidatesAsync(int minConfidence = 90, CancellationToken ct = default);
    Task<IReadOnlySet<TransactionId>> GetLinkedTransactionIdsAsync(CancellationToken ct = default);
    /// <summary>
    /// The pair is ordered, outgoing first and incoming second, so a transfer in the opposite
    /// direction is a different pair.
    /// </summary>
    Task<IEnumerable<TransferLink>> GetConfirmedByAccountPairAsync(AccountId outgoingAccountId, AccountId incomingAccountId, CancellationToken ct = default);
    Task<bool> IsTransactionLinkedAsync(TransactionId transactionId, CancellationToken ct = default);
    Task<IEnumerable<TransferLink>> GetByDateRangeAsync(DateOnly startDate, DateOnly endDate, CancellationToken ct = default);

    /// <summary>
    /// Gets pending transfer links involving ANY of the given accounts (outgoing or incoming).
    /// </summary>
    Task<IEnumerable<TransferLink>> GetPendingByAccountsAsync(IEnumerable<AccountId> accountIds, CancellationToken ct = default);

    /// <summary>
    /// Gets all transaction IDs involved in confirmed transfer links, optionally filtered by account IDs.
    /// When accountIds is null, removes the account filter (returns transfers across all accounts).
    /// </summary>
    Task<IReadOnlySet<TransactionId>> GetConfirmedTransactionIdsByAccountsAsync(IEnumerable<AccountId>? accountIds = null, CancellationToken ct = default);
}
