/*
 * Immutable record that carries one attachment's file metadata, storage and thumbnail paths,
 * hashes, OCR result, soft-delete state and links out of the domain model.
 * AttachmentMappingExtensions.ToDto fills every property from an Attachment.
 */
namespace RenlaRa.Application.Attachments.DTOs;

using RenlaRa.Domain.Attachments;

public record AttachmentDto
{
    public Guid Id { get; init; }
    public string FileName { get; init; }
    public string FileExtension { get; init; }
    public string MimeType { get; init; }
    public long FileSize { get; init; }
    public string FormattedFileSize { get; init; }
    public string StoragePath { get; init; }
    public string? ThumbnailPath { get; init; }
    public string? ThumbnailContentHash { get; init; }
    public string ContentHash { get; init; }
    public AttachmentSourceType SourceType { get; init; }
    public string? Url { get; init; }
    public string? Description { get; init; }
    public DateTime UploadedAt { get; init; }
    public string? OcrText { get; init; }
    public DateTime? OcrProcessedAt { get; init; }
    public bool IsDeleted { get; init; }
    public DateTime? DeletedAt { get; init; }
    public bool IsImage { get; init; }
    public bool IsPdf { get; init; }
    /// <summary>
    /// ToDto sets this from Links.Count, so it matches the length of Links for DTOs built there.
    /// </summary>
    public int LinkCount { get; init; }
    /// <summary>
    /// Defaults to an empty list, so a DTO created without links never exposes null here.
    /// </summary>
    public IReadOnlyList<AttachmentLinkDto> Links { get; init; } = [];
}
