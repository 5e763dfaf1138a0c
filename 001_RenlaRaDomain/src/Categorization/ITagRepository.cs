/*
 * Adds tag lookups by name, by search term and by visibility, plus a name-uniqueness check, to the
 * generic repository members.
 */
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Domain.Categorization;



public interface ITagRepository : IRepository<Tag, TagId>
{
    Task<Tag?> GetByNameAsync(string name, CancellationToken ct = default);
    Task<IEnumerable<Tag>> SearchAsync(string searchTerm, CancellationToken ct = default);
    Task<IEnumerable<Tag>> GetVisibleAsync(CancellationToken ct = default);
    /// <summary>
    /// excludeTagId defaults to null.
    /// </summary>
    Task<bool> ExistsWithNameAsync(string name, TagId? excludeTagId = null, CancellationToken ct = default);
}
