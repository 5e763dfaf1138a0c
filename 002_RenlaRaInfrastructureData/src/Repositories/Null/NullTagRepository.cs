/*
 * Stands in for ITagRepository storage without holding any tags: lookups yield null, searches and
 * the visible list are empty, name checks return false, and each write completes without effect.
 * The cancellation token is never read.
 */
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Infrastructure.Data.Repositories.Null;

public class NullTagRepository : ITagRepository
{
    /// <summary>
    /// Null for any id; callers must handle a missing tag.
    /// </summary>
    public Task<Tag> GetByIdAsync(TagId id, CancellationToken ct = default) => Task.FromResult<Tag>(null);
    public Task<IEnumerable<Tag>> GetAllAsync(CancellationToken ct = default) => Task.FromResult(Enumerable.Empty<Tag>());
    /// <summary>
    /// Discards the tag, so GetByNameAsync for its name still yields null.
    /// </summary>
    public Task AddAsync(Tag entity, CancellationToken ct = default) => Task.CompletedTask;
    public Task UpdateAsync(Tag entity, CancellationToken ct = default) => Task.CompletedTask;
    public Task DeleteAsync(Tag entity, CancellationToken ct = default) => Task.CompletedTask;
    public Task<bool> ExistsAsync(TagId id, CancellationToken ct = default) => Task.FromResult(false);

    /// <summary>
    /// Null for any name, including null or empty strings.
    /// </summary>
    public Task<Tag> GetByNameAsync(string name, CancellationToken ct = default) => Task.FromResult<Tag>(null);
    public Task<IEnumerable<Tag>> SearchAsync(string searchTerm, CancellationToken ct = default) => Task.FromResult(Enumerable.Empty<Tag>());
    public Task<IEnumerable<Tag>> GetVisibleAsync(CancellationToken ct = default) => Task.FromResult(Enumerable.Empty<Tag>());
    /// <summary>
    /// False lets any tag name pass a uniqueness check on create or rename, whatever the excluded
    /// id.
    /// </summary>
    public Task<bool> ExistsWithNameAsync(string name, TagId? excludeTagId = null, CancellationToken ct = default) => Task.FromResult(false);
}
