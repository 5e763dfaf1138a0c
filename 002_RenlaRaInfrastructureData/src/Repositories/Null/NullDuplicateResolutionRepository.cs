/*
 * Implements IDuplicateResolutionRepository as a repository that remembers nothing: every lookup
 * by id, fingerprint, payee pattern or account comes back null, empty or false, and each write
 * completes without effect. Because saved resolutions never come back, each import treats a
 * possible duplicate as one that has never been resolved. The cancellation token is ignored
 * throughout.
 */
using RenlaRa.Domain.Import;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Infrastructure.Data.Repositories.Null;

public class NullDuplicateResolutionRepository : IDuplicateResolutionRepository
{
    /// <summary>
    /// Null for any id; callers must handle a missing resolution.
    /// </summary>
    public Task<DuplicateResolution> GetByIdAsync(DuplicateResolutionId id, CancellationToken ct = default) => Task.FromResult<DuplicateResolution>(null);
    public Task<IEnumerable<DuplicateResolution>> GetAllAsync(CancellationToken ct = default) => Task.FromResult(Enumerable.Empty<DuplicateResolution>());
    public Task AddAsync(DuplicateResolution entity, CancellationToken ct = default) => Task.CompletedTask;
    public Task UpdateAsync(DuplicateResolution entity, CancellationToken ct = default) => Task.CompletedTask;
    public Task DeleteAsync(DuplicateResolution entity, CancellationToken ct = default) => Task.CompletedTask;
    public Task<bool> ExistsAsync(DuplicateResolutionId id, CancellationToken ct = default) => Task.FromResult(false);
    /// <summary>
    /// No stored fingerprint is ever found, whatever account and fingerprint string are passed.
    /// </summary>
    public Task<DuplicateResolution> FindByFingerprintAsync(Guid accountId, string fingerprint, CancellationToken ct = default) => Task.FromResult<DuplicateResolution>(null);
    /// <summary>
    /// The payee and amount pair is ignored, so a match by pattern never succeeds either.
    /// </summary>
    public Task<DuplicateResolution> FindByPatternAsync(Guid accountId, string normalizedPayee, decimal amount, CancellationToken ct = default) => Task.FromResult<DuplicateResolution>(null);
    public Task<IReadOnlyList<DuplicateResolution>> GetByAccountAsync(Guid accountId, CancellationToken ct = default) => Task.FromResult<IReadOnlyList<DuplicateResolution>>(Array.Empty<DuplicateResolution>());
    public Task<IReadOnlyList<DuplicateResolution>> GetMostUsedAsync(int limit = 20, CancellationToken ct = default) => Task.FromResult<IReadOnlyList<DuplicateResolution>>(Array.Empty<DuplicateResolution>());
    /// <summary>
    /// This overload keyed by account and fingerprint returns false as well, which agrees with
    /// FindByFingerprintAsync returning null.
    /// </summary>
    public Task<bool> ExistsAsync(Guid accountId, string fingerprint, CancellationToken ct = default) => Task.FromResult(false);
    /// <summary>
    /// Reports zero rows removed, since no resolutions are held for any account.
    /// </summary>
    public Task<int> DeleteByAccountAsync(Guid accountId, CancellationToken ct = default) => Task.FromResult(0);
}
