/*
 * Answers IPayeeMasterRepository requests with no payee data: every single-payee lookup yields
 * null, every collection query yields an empty sequence or list, and each write is discarded. Raw
 * payee names and bank descriptions are never matched, so payee normalization finds no master
 * record and no default category. Limits, search terms and the cancellation token are accepted but
 * never read.
 */
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Infrastructure.Data.Repositories.Null;

public class NullPayeeMasterRepository : IPayeeMasterRepository
{
    /// <summary>
    /// Null for any id; GetByIdWithPatternsAsync gives the same answer.
    /// </summary>
    public Task<PayeeMaster> GetByIdAsync(PayeeId id, CancellationToken ct = default) => Task.FromResult<PayeeMaster>(null);
    public Task<IEnumerable<PayeeMaster>> GetAllAsync(CancellationToken ct = default) => Task.FromResult(Enumerable.Empty<PayeeMaster>());
    /// <summary>
    /// Add, update and delete complete at once without keeping the payee, so later searches still
    /// find nothing.
    /// </summary>
    public Task AddAsync(PayeeMaster entity, CancellationToken ct = default) => Task.CompletedTask;
    public Task UpdateAsync(PayeeMaster entity, CancellationToken ct = default) => Task.CompletedTask;
    public Task DeleteAsync(PayeeMaster entity, CancellationToken ct = default) => Task.CompletedTask;
    public Task<bool> ExistsAsync(PayeeId id, CancellationToken ct = default) => Task.FromResult(false);

    /// <summary>
    /// No match is found for any raw name, so callers fall back to whatever they do for an unknown
    /// payee.
    /// </summary>
    public Task<PayeeMaster> FindMatchingAsync(string rawPayeeName, CancellationToken ct = default) => Task.FromResult<PayeeMaster>(null);
    /// <summary>
    /// The limit is not used; an empty result is returned whether it is 20 or any other value.
    /// </summary>
    public Task<IEnumerable<PayeeMaster>> SearchAsync(string searchTerm, int limit = 20, CancellationToken ct = default) => Task.FromResult(Enumerable.Empty<PayeeMaster>());
    public Task<IEnumerable<PayeeMaster>> GetMostUsedAsync(int limit = 50, CancellationToken ct = default) => Task.FromResult(Enumerable.Empty<PayeeMaster>());
    public Task<IEnumerable<PayeeMaster>> GetRecentlyUsedAsync(int limit = 20, CancellationToken ct = default) => Task.FromResult(Enumerable.Empty<PayeeMaster>());
    public Task<PayeeMaster> GetByNormalizedNameAsync(string normalizedName, CancellationToken ct = default) => Task.FromResult<PayeeMaster>(null);
    public Task<IEnumerable<PayeeMaster>> GetWithDefaultCategoryAsync(CancellationToken ct = default) => Task.FromResult(Enumerable.Empty<PayeeMaster>());
    public Task<IEnumerable<PayeeMaster>> GetVisibleAsync(CancellationToken ct = default) => Task.FromResult(Enumerable.Empty<PayeeMaster>());
    /// <summary>
    /// This list-returning form of the matching lookup gives an empty read-only list rather than
    /// null.
    /// </summary>
    public Task<IReadOnlyList<PayeeMaster>> FindAllMatchingAsync(string rawPayeeName, CancellationToken ct = default) => Task.FromResult<IReadOnlyList<PayeeMaster>>(Array.Empty<PayeeMaster>());

    /// <summary>
    /// Null for any bank description, consistent with FindMatchingAsync.
    /// </summary>
    public Task<PayeeMaster> FindByPatternAsync(string rawBankDescription, CancellationToken ct = default) => Task.FromResult<PayeeMaster>(null);
    public Task<PayeeMaster> GetByIdWithPatternsAsync(PayeeId id, CancellationToken ct = default) => Task.FromResult<PayeeMaster>(null);
    public Task<IReadOnlyList<PayeeMaster>> GetAllWithPatternsAsync(CancellationToken ct = default) => Task.FromResult<IReadOnlyList<PayeeMaster>>(Array.Empty<PayeeMaster>());
    /// <summary>
    /// Returns no payee-to-category mappings, so anything learned from transaction history starts
    /// from an empty set.
    /// </summary>
    public Task<IReadOnlyList<PayeeCategoryMapping>> GetCategoryMappingsFromTransactionHistoryAsync(CancellationToken ct = default) => Task.FromResult<IReadOnlyList<PayeeCategoryMapping>>(Array.Empty<PayeeCategoryMapping>());
}
