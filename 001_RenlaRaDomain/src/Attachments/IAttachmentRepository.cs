/*
 * Declares storage for Attachment aggregates and the queries that join them to other records
 * through AttachmentLink, plus content-hash, extension, date, search, count and total-size reads.
 */
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Attachments;

/// <summary>
/// Repository interface for Attachment aggregate
/// </summary>
public interface IAttachmentRepository : IRepository<Attachment, AttachmentId>
{
    Task<Attachment?> GetByIdWithLinksAsync(AttachmentId id, CancellationToken ct = default);
    /// <summary>
    /// Entity IDs are plain Guids, so every entity query takes the AttachmentEntityType with the
    /// ID; the same Guid under two types names two different entities.
    /// </summary>
    Task<IReadOnlyList<Attachment>> GetByEntityAsync(AttachmentEntityType entityType, Guid entityId, CancellationToken ct = default);
    Task<IReadOnlyList<Attachment>> GetUnlinkedAsync(CancellationToken ct = default);
    /// <summary>
    /// FindByContentHashAsync returns one match or null, while CountByContentHashAsync reports how
    /// many attachments share that hash.
    /// </summary>
    Task<Attachment?> FindByContentHashAsync(string contentHash, CancellationToken ct = default);
    Task<int> CountByContentHashAsync(string contentHash, CancellationToken ct = default);
    Task<IReadOnlyList<Attachment>> GetAllAsync(bool includeDeleted = false, CancellationToken ct = default);
    Task<IReadOnlyList<Attachment>> GetByFileExtensionAsync(string extension, CancellationToken ct = default);
    Task<IReadOnlyList<Attachment>> GetByDateRangeAsync(DateTime startDate, DateTime endDate, CancellationToken ct = default);
    Task<IReadOnlyList<Attachment>> SearchAsync(string searchTerm, CancellationToken ct = default);
    Task<int> GetCountAsync(bool includeDeleted = false, CancellationToken ct = default);
    Task<long> GetTotalSizeAsync(CancellationToken ct = default);
    Task<bool> HasAttachmentsAsync(AttachmentEntityType entityType, Guid entityId, CancellationToken ct = default);
    Task<int> GetAttachmentCountForEntityAsync(AttachmentEntityType entityType, Guid entityId, CancellationToken ct = default);
    /// <summary>
    /// Batch form of the per-entity count for many entities of one type, keyed by entity Guid.
    /// </summary>
    Task<IReadOnlyDictionary<Guid, int>> GetAttachmentCountsForEntitiesAsync(AttachmentEntityType entityType, IEnumerable<Guid> entityIds, CancellationToken ct = default);
}
