using RenlaRa.Domain.Accounts;

namespace RenlaRa.Domain.Banking;

/// <summary>
/// Persistence contract for learned transfer patterns.
/// </summary>
public interface ITransferPatternRepository
{
    Task<TransferPattern?> GetByIdAsync(TransferPatternId id, CancellationToken ct = default);
    Task<IEnumerable<TransferPattern>> GetAllAsync(CancellationToken ct = default);
    Task<IEnumerable<TransferPattern>> GetActiveAsync(CancellationToken ct = default);

    /// <summary>
    /// Checks if any active patterns exist (fast existence check).
    /// </summary>
    Task<bool> HasAnyActiveAsync(CancellationToken ct = default);

    Task AddAsync(TransferPattern entity, CancellationToken ct = default);

    Task UpdateAsync(TransferPattern entity, CancellationToken ct = default);

    Task DeleteAsync(TransferPattern entity, CancellationToken ct = default);

    /// <summary>
    /// Finds a pattern by its key components: source account, target account, and normalized payee pattern.
    /// </summary>
    Task<TransferPattern?> FindPatternAsync(
        AccountId outgoingAccountId,
        AccountId incomingAccountId,
        string normalizedPayeePattern,
        CancellationToken ct = default);

    /// <summary>
    /// Gets all patterns originating from a specific account.
    /// </summary>
    Task<IEnumerable<TransferPattern>> GetByOutgoingAccountAsync(AccountId outgoingAccountId, CancellationToken ct = default);

    /// <summary>
    /// Finds patterns where the outgoing account matches and the normalized payee pattern
    /// is contained within or similar to the given payee.
    /// </summary>
    Task<IEnumerable<TransferPattern>> FindMatchingPatternsAsync(
        AccountId outgoingAccountId,
        string normalizedPayee,
        CancellationToken ct = default);

    /// <summary>
    /// Gets most-used patterns ordered by count (top N).
    /// </summary>
    Task<IEnumerable<TransferPattern>> GetMostUsedPatternsAsync(
        int limit = 20,
        CancellationToken ct = default);

    /// <summary>
    /// Gets patterns that haven't been used in a while (by LastUsedAt).
    /// Returns all patterns if none have been used.
    /// </summary>
    Task<IEnumerable<TransferPattern>> GetStalePatternsAsync(CancellationToken ct = default);

    /// <summary>
    /// Deactivates all patterns for a given account.
    /// </summary>
    Task DeactivateByAccountAsync(AccountId accountId, CancellationToken ct = default);
}
