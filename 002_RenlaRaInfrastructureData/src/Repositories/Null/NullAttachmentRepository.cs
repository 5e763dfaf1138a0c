/*
 * Stands in for attachment storage with nothing behind it: every query completes synchronously
 * with null, an empty collection, false or zero, and every write completes without doing anything.
 * Nothing is kept between calls, so an attachment passed to AddAsync is not returned afterwards by
 * GetByIdAsync, ExistsAsync or any listing. Cancellation tokens are accepted but never inspected.
 */
using RenlaRa.Domain.Attachments;

namespace RenlaRa.Infrastructure.Data.Repositories.Null;

public class NullAttachmentRepository : IAttachmentRepository
{
    public Task<Attachment?> GetByIdAsync(AttachmentId id, CancellationToken ct = default)
        => Task.FromResult<Attachment?>(null);

    public Task<IEnumerable<Attachment>> GetAllAsync(CancellationToken ct = default)
        => Task.FromResult<IEnumerable<Attachment>>(Enumerable.Empty<Attachment>());

    /// <summary>
    /// The entity is discarded, so a caller that adds an attachment and then reads it back in the
    /// same flow gets null rather than the added attachment.
    /// </summary>
    public Task AddAsync(Attachment entity, CancellationToken ct = default)
        => Task.CompletedTask;

    public Task UpdateAsync(Attachment entity, CancellationToken ct = default)
        => Task.CompletedTask;

    public Task DeleteAsync(Attachment entity, CancellationToken ct = default)
        => Task.CompletedTask;

    public Task<bool> ExistsAsync(AttachmentId id, CancellationToken ct = default)
        => Task.FromResult(false);

    public Task<Attachment?> GetByIdWithLinksAsync(AttachmentId id, CancellationToken ct = default)
        => Task.FromResult<Attachment?>(null);

    public Task<IReadOnlyList<Attachment>> GetByEntityAsync(AttachmentEntityType entityType, Guid entityId, CancellationToken ct = default)
        => Task.FromResult<IReadOnlyList<Attachment>>(Array.Empty<Attachment>());

    public Task<IReadOnlyList<Attachment>> GetUnlinkedAsync(CancellationToken ct = default)
        => Task.FromResult<IReadOnlyList<Attachment>>(Array.Empty<Attachment>());

    /// <summary>
    /// Null here, together with CountByContentHashAsync returning 0, means any check for an
    /// existing attachment with the same content hash finds none.
    /// </summary>
    public Task<Attachment?> FindByContentHashAsync(string contentHash, CancellationToken ct = default)
        => Task.FromResult<Attachment?>(null);

    public Task<int> CountByContentHashAsync(string contentHash, CancellationToken ct = default)
        => Task.FromResult(0);

    public Task<IReadOnlyList<Attachment>> GetAllAsync(bool includeDeleted = false, CancellationToken ct = default)
        => Task.FromResult<IReadOnlyList<Attachment>>(Array.Empty<Attachment>());

    public Task<IReadOnlyList<Attachment>> GetByFileExtensionAsync(string extension, CancellationToken ct = default)
        => Task.FromResult<IReadOnlyList<Attachment>>(Array.Empty<Attachment>());

    public Task<IReadOnlyList<Attachment>> GetByDateRangeAsync(DateTime startDate, DateTime endDate, CancellationToken ct = default)
        => Task.FromResult<IReadOnlyList<Attachment>>(Array.Empty<Attachment>());

    public Task<IReadOnlyList<Attachment>> SearchAsync(string searchTerm, CancellationToken ct = default)
        => Task.FromResult<IReadOnlyList<Attachment>>(Array.Empty<Attachment>());

    public Task<int> GetCountAsync(bool includeDeleted = false, CancellationToken ct = default)
        => Task.FromResult(0);

    /// <summary>
    /// The 0L literal matches the long return type, and a zero total size agrees with GetCountAsync
    /// reporting no attachments.
    /// </summary>
    public Task<long> GetTotalSizeAsync(CancellationToken ct = default)
        => Task.FromResult(0L);

    public Task<bool> HasAttachmentsAsync(AttachmentEntityType entityType, Guid entityId, CancellationToken ct = default)
        => Task.FromResult(false);

    public Task<int> GetAttachmentCountForEntityAsync(AttachmentEntityType entityType, Guid entityId, CancellationToken ct = default)
        => Task.FromResult(0);

    /// <summary>
    /// A fresh empty dictionary is built on each call, and it holds no key for any of the requested
    /// entityIds, so readers should use TryGetValue or default to zero rather than index the result
    /// by id.
    /// </summary>
    public Task<IReadOnlyDictionary<Guid, int>> GetAttachmentCountsForEntitiesAsync(AttachmentEntityType entityType, IEnumerable<Guid> entityIds, CancellationToken ct = default)
        => Task.FromResult<IReadOnlyDictionary<Guid, int>>(new Dictionary<Guid, int>());
}
