using RenlaRa.Domain.Common;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Domain.Import;




/// <summary>
/// Stores saved duplicate decisions per account so later imports apply them without asking again. A
/// lookup by exact fingerprint and a looser lookup by normalized payee plus amount are both
/// available.
/// </summary>
public interface IDuplicateResolutionRepository : IRepository<DuplicateResolution, DuplicateResolutionId>
{
    /// <summary>
    /// Finds a resolution by exact fingerprint match.
    /// </summary>
    Task<DuplicateResolution?> FindByFingerprintAsync(
        Guid accountId,
        string fingerprint,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Finds a resolution by pattern matching (normalized payee + amount).
    /// </summary>
    Task<DuplicateResolution?> FindByPatternAsync(
        Guid accountId,
        string normalizedPayee,
        decimal amount,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets all resolutions for an account.
    /// </summary>
    Task<IReadOnlyList<DuplicateResolution>> GetByAccountAsync(
        Guid accountId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the most frequently used resolutions.
    /// </summary>
    Task<IReadOnlyList<DuplicateResolution>> GetMostUsedAsync(
        int limit = 20,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Checks if any resolutions exist for an account.
    /// </summary>
    Task<bool> ExistsAsync(
        Guid accountId,
        string fingerprint,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Deletes all resolutions for an account.
    /// </summary>
    Task<int> DeleteByAccountAsync(
        Guid accountId,
        CancellationToken cancellationToken = default);
}
