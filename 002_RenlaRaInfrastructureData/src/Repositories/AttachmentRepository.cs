using Microsoft.EntityFrameworkCore;
using RenlaRa.Domain.Attachments;

namespace RenlaRa.Infrastructure.Data.Repositories;

/// <summary>
/// Repository implementation for Attachment entity.
/// Handles all database operations for file attachments.
/// </summary>
public class AttachmentRepository : IAttachmentRepository
{
    private readonly RenlaRaDbContext _context;

    /// <summary>
    /// Initializes a new instance of the AttachmentRepository class.
    /// </summary>
    /// <param name="context">Database context</param>
    public AttachmentRepository(RenlaRaDbContext context)
    {
        _context = context ?? throw new ArgumentNullException(nameof(context));
    }

    // ===== PRIMARY QUERIES =====

    /// <summary>
    /// Gets an attachment by ID (without links).
    /// </summary>
    /// <param name="id">Attachment identifier</param>
    /// <param name="ct">Cancellation token</param>
    /// <returns>Attachment or null if not found</returns>
    public async Task<Attachment?> GetByIdAsync(AttachmentId id, CancellationToken ct = default)
    {
        // No IsDeleted filter is applied, so soft-deleted attachments are returned by ID; the same
        // holds for GetByIdWithLinksAsync and ExistsAsync.
        return await _context.Attachments
            .FirstOrDefaultAsync(a => a.Id == id, ct);
    }

    /// <summary>
    /// Gets an attachment by ID with all links loaded.
    /// </summary>
    /// <param name="id">Attachment identifier</param>
    /// <param name="ct">Cancellation token</param>
    /// <returns>Attachment with links or null if not found</returns>
    public async Task<Attachment?> GetByIdWithLinksAsync(AttachmentId id, CancellationToken ct = default)
    {
        return await _context.Attachments
            .Include(a => a.Links)
            .FirstOrDefaultAsync(a => a.Id == id, ct);
    }

    /// <summary>
    /// Gets all non-deleted attachments.
    /// </summary>
    /// <param name="ct">Cancellation token</param>
    /// <returns>List of attachments ordered by upload date descending</returns>
    public async Task<IEnumerable<Attachment>> GetAllAsync(CancellationToken ct = default)
    {
        return await _context.Attachments
            .Include(a => a.Links)
            .Where(a => !a.IsDeleted)
            .OrderByDescending(a => a.UploadedAt)
            .ToListAsync(ct);
    }

    /// <summary>
    /// Gets all attachments with optional filtering.
    /// </summary>
    /// <param name="includeDeleted">Whether to include soft-deleted attachments</param>
    /// <param name="ct">Cancellation token</param>
    /// <returns>List of attachments</returns>
    public async Task<IReadOnlyList<Attachment>> GetAllAsync(bool includeDeleted = false, CancellationToken ct = default)
    {
        var query = _context.Attachments
            .Include(a => a.Links)
            .AsQueryable();

        // When includeDeleted is true the query returns every row, soft-deleted ones included, in
        // the same descending upload order.
        if (!includeDeleted)
        {
            query = query.Where(a => !a.IsDeleted);
        }

        return await query
            .OrderByDescending(a => a.UploadedAt)
            .ToListAsync(ct);
    }

    /// <summary>
    /// Gets attachments linked to a specific entity.
    /// </summary>
    /// <param name="entityType">Type of entity to get attachments for</param>
    /// <param name="entityId">ID of the entity</param>
    /// <param name="ct">Cancellation token</param>
    /// <returns>List of attachments linked to the entity</returns>
    public async Task<IReadOnlyList<Attachment>> GetByEntityAsync(
        AttachmentEntityType entityType,
        Guid entityId,
        CancellationToken ct = default)
    {
        return await _context.Attachments
            .Include(a => a.Links)
            .Where(a => !a.IsDeleted && a.Links.Any(l => l.EntityType == entityType && l.EntityId == entityId))
            .OrderByDescending(a => a.UploadedAt)
            .ToListAsync(ct);
    }

    /// <summary>
    /// Gets unlinked attachments (orphaned files).
    /// </summary>
    /// <param name="ct">Cancellation token</param>
    /// <returns>List of unlinked attachments</returns>
    public async Task<IReadOnlyList<Attachment>> GetUnlinkedAsync(CancellationToken ct = default)
    {
        return await _context.Attachments
            .Include(a => a.Links)
            .Where(a => !a.IsDeleted && !a.Links.Any())
            .OrderByDescending(a => a.UploadedAt)
            .ToListAsync(ct);
    }

    // ===== DUPLICATE DETECTION =====

    /// <summary>
    /// Finds an attachment by content hash (SHA-256).
    /// Useful for detecting duplicate file uploads.
    /// </summary>
    /// <param name="contentHash">SHA-256 hash of file content</param>
    /// <param name="ct">Cancellation token</param>
    /// <returns>Attachment if found, null otherwise</returns>
    public async Task<Attachment?> FindByContentHashAsync(string contentHash, CancellationToken ct = default)
    {
        return await _context.Attachments
            .Include(a => a.Links)
            .FirstOrDefaultAsync(a => a.ContentHash == contentHash && !a.IsDeleted, ct);
    }

    /// <summary>
    /// Counts attachments with the same content hash.
    /// </summary>
    /// <param name="contentHash">SHA-256 hash to count</param>
    /// <param name="ct">Cancellation token</param>
    /// <returns>Number of attachments with the same content</returns>
    public async Task<int> CountByContentHashAsync(string contentHash, CancellationToken ct = default)
    {
        return await _context.Attachments
            .CountAsync(a => a.ContentHash == contentHash && !a.IsDeleted, ct);
    }

    // ===== FILTERING/SEARCH =====

    /// <summary>
    /// Gets attachments by file type (extension).
    /// </summary>
    /// <param name="extension">File extension (e.g., ".pdf", ".jpg")</param>
    /// <param name="ct">Cancellation token</param>
    /// <returns>List of matching attachments</returns>
    public async Task<IReadOnlyList<Attachment>> GetByFileExtensionAsync(string extension, CancellationToken ct = default)
    {
        // A bare "pdf" becomes ".pdf", so callers may pass the extension with or without its dot.
        // An empty or null extension is not guarded here; null throws before any query runs.
        var ext = extension.StartsWith('.') ? extension : "." + extension;
        return await _context.Attachments
            .Include(a => a.Links)
            .Where(a => !a.IsDeleted && a.FileExtension.ToLower() == ext.ToLower())
            .OrderByDescending(a => a.UploadedAt)
            .ToListAsync(ct);
    }

    /// <summary>
    /// Gets attachments uploaded within a date range.
    /// </summary>
    /// <param name="startDate">Start date (inclusive)</param>
    /// <param name="endDate">End date (inclusive)</param>
    /// <param name="ct">Cancellation token</param>
    /// <returns>List of attachments in date range</returns>
    public async Task<IReadOnlyList<Attachment>> GetByDateRangeAsync(
        DateTime startDate,
        DateTime endDate,
        CancellationToken ct = default)
    {
        return await _context.Attachments
            .Include(a => a.Links)
            .Where(a => !a.IsDeleted && a.UploadedAt >= startDate && a.UploadedAt <= endDate)
            .OrderByDescending(a => a.UploadedAt)
            .ToListAsync(ct);
    }

    /// <summary>
    /// Searches attachments by filename.
    /// </summary>
    /// <param name="searchTerm">Search term to match against filename</param>
    /// <param name="ct">Cancellation token</param>
    /// <returns>List of attachments matching the search term</returns>
    public async Task<IReadOnlyList<Attachment>> SearchAsync(string searchTerm, CancellationToken ct = default)
    {
        // The term is lowered once in memory and compared against lowered columns in SQL, making
        // the match case-insensitive. An empty term matches every non-deleted attachment, since
        // Contains("") is true.
        var term = searchTerm.ToLower();
        return await _context.Attachments
            .Include(a => a.Links)
            .Where(a => !a.IsDeleted && 
                       (a.FileName.ToLower().Contains(term) || 
                        (a.Description != null && a.Description.ToLower().Contains(term))))
            .OrderByDescending(a => a.UploadedAt)
            .ToListAsync(ct);
    }

    // ===== STATISTICS =====

    /// <summary>
    /// Gets total count of attachments, optionally including soft-deleted ones.
    /// </summary>
    /// <param name="includeDeleted">Whether to include soft-deleted</param>
    /// <param name="ct">Cancellation token</param>
    /// <returns>Count of attachments</returns>
    public async Task<int> GetCountAsync(bool includeDeleted = false, CancellationToken ct = default)
    {
        var query = _context.Attachments.AsQueryable();
        if (!includeDeleted)
            query = query.Where(a => !a.IsDeleted);
        return await query.CountAsync(ct);
    }

    /// <summary>
    /// Gets total size (in bytes) of all active attachments.
    /// </summary>
    /// <param name="ct">Cancellation token</param>
    /// <returns>Total file size in bytes</returns>
    public async Task<long> GetTotalSizeAsync(CancellationToken ct = default)
    {
        // An empty set sums to 0 rather than null. The result is a long, so the total may exceed
        // int range even if FileSize fits in an int.
        return await _context.Attachments
            .Where(a => !a.IsDeleted)
            .SumAsync(a => a.FileSize, ct);
    }

    /// <summary>
    /// Checks if an entity has any attachments.
    /// </summary>
    /// <param name="entityType">Type of entity</param>
    /// <param name="entityId">ID of entity</param>
    /// <param name="ct">Cancellation token</param>
    /// <returns>True if entity has attachments, false otherwise</returns>
    public async Task<bool> HasAttachmentsAsync(AttachmentEntityType entityType, Guid entityId, CancellationToken ct = default)
    {
        // This query reads links directly and never checks IsDeleted on the attachment, so a link
        // to a soft-deleted attachment still counts here, unlike in GetByEntityAsync.
        return await _context.AttachmentLinks
            .AnyAsync(l => l.EntityType == entityType && l.EntityId == entityId, ct);
    }

    /// <summary>
    /// Gets count of attachments for a specific entity.
    /// </summary>
    /// <param name="entityType">Type of entity</param>
    /// <param name="entityId">ID of entity</param>
    /// <param name="ct">Cancellation token</param>
    /// <returns>Count of attachments</returns>
    public async Task<int> GetAttachmentCountForEntityAsync(
        AttachmentEntityType entityType,
        Guid entityId,
        CancellationToken ct = default)
    {
        // Counts link rows, not distinct attachments, and ignores the attachment's IsDeleted flag,
        // so the number can differ from GetByEntityAsync(...).Count for the same entity.
        return await _context.AttachmentLinks
            .CountAsync(l => l.EntityType == entityType && l.EntityId == entityId, ct);
    }

    /// <summary>
    /// Gets attachment counts for multiple entities in one query.
    /// </summary>
    /// <param name="entityType">Type of entity</param>
    /// <param name="entityIds">IDs of entities</param>
    /// <param name="ct">Cancellation token</param>
    /// <returns>Dictionary mapping entity IDs to attachment counts</returns>
    public async Task<IReadOnlyDictionary<Guid, int>> GetAttachmentCountsForEntitiesAsync(
        AttachmentEntityType entityType,
        IEnumerable<Guid> entityIds,
        CancellationToken ct = default)
    {
        // The sequence is materialized once so it is enumerated only a single time and can be sent
        // to the database as a list parameter for the IN clause.
        var idList = entityIds.ToList();
        // An empty ID list returns at once without a round trip to the database.
        if (idList.Count == 0)
            return new Dictionary<Guid, int>();

        // Count attachments for each entity
        var counts = await _context.AttachmentLinks
            .Where(l => l.EntityType == entityType && idList.Contains(l.EntityId))
            .GroupBy(l => l.EntityId)
            .Select(g => new { EntityId = g.Key, Count = g.Count() })
            .ToDictionaryAsync(x => x.EntityId, x => x.Count, ct);

        return counts;
    }

    // ===== HELPERS =====

    /// <summary>
    /// Adds a new attachment.
    /// </summary>
    /// <param name="attachment">Attachment to add</param>
    /// <param name="ct">Cancellation token</param>
    public async Task AddAsync(Attachment attachment, CancellationToken ct = default)
    {
        // This only marks the entity as Added in the context; nothing is written until the caller
        // saves changes.
        await _context.Attachments.AddAsync(attachment, ct);
    }

    /// <summary>
    /// Updates an existing attachment.
    /// </summary>
    /// <param name="attachment">Attachment to update</param>
    /// <param name="ct">Cancellation token</param>
    public Task UpdateAsync(Attachment attachment, CancellationToken ct = default)
    {
        // Update marks the whole graph reachable from the attachment as modified. Like Add and
        // Remove, it takes effect only when the caller saves changes.
        _context.Attachments.Update(attachment);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Deletes an attachment.
    /// </summary>
    /// <param name="attachment">Attachment to delete</param>
    /// <param name="ct">Cancellation token</param>
    public Task DeleteAsync(Attachment attachment, CancellationToken ct = default)
    {
        // This removes the row on save and does not set IsDeleted; soft deletion has to be done
        // through UpdateAsync instead.
        _context.Attachments.Remove(attachment);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Checks if an attachment exists.
    /// </summary>
    /// <param name="id">Attachment identifier</param>
    /// <param name="ct">Cancellation token</param>
    /// <returns>True if attachment exists, false otherwise</returns>
    public async Task<bool> ExistsAsync(AttachmentId id, CancellationToken ct = default)
    {
        return await _context.Attachments.AnyAsync(a => a.Id == id, ct);
    }
}
