using RenlaRa.Domain.Attachments.Events;
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Attachments;

/// <summary>
/// Aggregate root for a stored document (receipt, statement, contract...) and its links to the
/// records it supports. An uploaded file is stored by content hash; a linked file keeps its own
/// rooted path in StoragePath; a URL keeps the address in Url. Deleting is soft: the row and its
/// stored content stay.
/// </summary>
public class Attachment : AggregateRoot<AttachmentId>
{
    public static readonly string[] ImageExtensions = [".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp", ".tif", ".tiff"];

    public static readonly string[] AllowedExtensions =
        [".pdf", .. ImageExtensions, ".doc", ".docx", ".xls", ".xlsx", ".csv", ".txt"];

    private readonly List<AttachmentLink> _links = [];

    private Attachment() : base() { } // EF Core

    private Attachment(
        AttachmentId id,
        AttachmentSourceType sourceType,
        string fileName,
        string mimeType,
        long fileSize,
        string storagePath,
        string contentHash)
        : base(id)
    {
        SourceType = sourceType;
        FileName = fileName;
        FileExtension = Path.GetExtension(fileName).ToLowerInvariant();
        MimeType = mimeType;
        FileSize = fileSize;
        StoragePath = storagePath;
        ContentHash = contentHash;
        UploadedAt = DateTime.UtcNow;
    }

    public string FileName { get; private set; } = null!;
    public string FileExtension { get; private set; } = null!;
    public string MimeType { get; private set; } = null!;
    public long FileSize { get; private set; }
    public string StoragePath { get; private set; } = null!;
    public string? ThumbnailPath { get; private set; }
    public string? ThumbnailContentHash { get; private set; }
    public string ContentHash { get; private set; } = null!;
    public AttachmentSourceType SourceType { get; private set; }
    public string? Url { get; private set; }
    public string? Description { get; private set; }
    public DateTime UploadedAt { get; private set; }
    public string? OcrText { get; private set; }
    public DateTime? OcrProcessedAt { get; private set; }
    public bool IsDeleted { get; private set; }
    public DateTime? DeletedAt { get; private set; }

    public IReadOnlyCollection<AttachmentLink> Links => _links.AsReadOnly();

    public bool IsImage => ImageExtensions.Contains(FileExtension);
    public bool IsPdf => FileExtension == ".pdf";
    public string FormattedFileSize => FormatFileSize(FileSize);

    /// <summary>
    /// An uploaded file, stored under storagePath in the content store.
    /// </summary>
    public static Attachment Create(string fileName, string mimeType, long fileSizeBytes, string storagePath, string contentHash)
    {
        Guard.NotNullOrWhiteSpace(fileName);
        Guard.NotNullOrWhiteSpace(storagePath);
        Guard.NotNullOrWhiteSpace(contentHash);
        Guard.Require(fileSizeBytes >= 0, "File size cannot be negative.");

        return new Attachment(AttachmentId.New(), AttachmentSourceType.EmbeddedFile, fileName,
            string.IsNullOrWhiteSpace(mimeType) ? "application/octet-stream" : mimeType,
            fileSizeBytes, storagePath, contentHash);
    }

    /// <summary>
    /// A file left where it is; its rooted path is kept as the storage path and nothing is copied.
    /// </summary>
    public static Attachment CreateLinkedFile(string filePath, string? description = null)
    {
        Guard.NotNullOrWhiteSpace(filePath);

        var attachment = new Attachment(AttachmentId.New(), AttachmentSourceType.LinkedFile,
            Path.GetFileName(filePath), "application/octet-stream", 0, filePath, string.Empty);
        attachment.Description = description;
        return attachment;
    }

    /// <summary>
    /// A web address; displayName (or the address itself) serves as the file name.
    /// </summary>
    public static Attachment CreateUrl(string url, string? displayName = null, string? description = null)
    {
        Guard.NotNullOrWhiteSpace(url);

        var attachment = new Attachment(AttachmentId.New(), AttachmentSourceType.Url,
            string.IsNullOrWhiteSpace(displayName) ? url : displayName, "text/uri-list", 0, url, string.Empty);
        attachment.Url = url;
        attachment.Description = description;
        return attachment;
    }

    public static string FormatFileSize(long bytes) => bytes switch
    {
        < 1024 => $"{bytes} B",
        < 1024 * 1024 => $"{bytes / 1024.0:0.#} KB",
        < 1024L * 1024 * 1024 => $"{bytes / (1024.0 * 1024):0.#} MB",
        _ => $"{bytes / (1024.0 * 1024 * 1024):0.##} GB"
    };

    public bool IsLinkedTo(AttachmentEntityType entityType, Guid entityId) =>
        _links.Any(l => l.EntityType == entityType && l.EntityId == entityId);

    /// <summary>
    /// Links this attachment to a record; a record is linked at most once.
    /// </summary>
    public AttachmentLink LinkToEntity(AttachmentEntityType entityType, Guid entityId, AttachmentLinkType linkType, string? notes = null)
    {
        Guard.Require(!IsDeleted, "A deleted attachment cannot be linked.");
        Guard.Require(entityId != Guid.Empty, "Entity ID cannot be empty.");
        Guard.Require(!IsLinkedTo(entityType, entityId), "The attachment is already linked to this record.");

        var link = new AttachmentLink(Id, entityType, entityId, linkType, _links.Count, notes);
        _links.Add(link);
        IncrementVersion();
        AddDomainEvent(new AttachmentLinkedEvent(Id, entityType, entityId, linkType));
        return link;
    }

    public void UnlinkFromEntity(AttachmentEntityType entityType, Guid entityId)
    {
        var link = _links.FirstOrDefault(l => l.EntityType == entityType && l.EntityId == entityId);
        Guard.Require(link is not null, "The attachment is not linked to this record.");

        _links.Remove(link!);
        IncrementVersion();
        AddDomainEvent(new AttachmentUnlinkedEvent(Id, entityType, entityId));
    }

    public void UpdateDescription(string? description)
    {
        Description = string.IsNullOrWhiteSpace(description) ? null : description.Trim();
        IncrementVersion();
        AddDomainEvent(new AttachmentDescriptionUpdatedEvent(Id, Description ?? string.Empty));
    }

    public void SetThumbnailContentHash(string thumbnailContentHash)
    {
        ThumbnailContentHash = thumbnailContentHash;
        IncrementVersion();
    }

    public void SetThumbnailPath(string thumbnailPath)
    {
        ThumbnailPath = thumbnailPath;
        IncrementVersion();
    }

    public void UpdateStoragePath(string storagePath)
    {
        Guard.NotNullOrWhiteSpace(storagePath);
        StoragePath = storagePath;
        IncrementVersion();
    }

    /// <summary>
    /// Soft delete: the attachment is marked deleted; its row, links and content stay.
    /// </summary>
    public void Delete()
    {
        if (IsDeleted)
            return;

        IsDeleted = true;
        DeletedAt = DateTime.UtcNow;
        IncrementVersion();
        AddDomainEvent(new AttachmentDeletedEvent(Id, FileName));
    }
}
