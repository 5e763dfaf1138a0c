/*
 * Holds the read-side summary of one attachment, including preformatted size, image and PDF flags,
 * optional thumbnail data and link count.
 */
namespace RenlaRa.Application.Attachments.DTOs;

public record AttachmentSummaryDto
{
    public Guid Id { get; init; }
    public string FileName { get; init; }
    public string FileExtension { get; init; }
    public string FormattedFileSize { get; init; }
    public string StoragePath { get; init; }
    public string? ThumbnailPath { get; init; }
    public string? ThumbnailContentHash { get; init; }
    public bool IsImage { get; init; }
    public bool IsPdf { get; init; }
    public DateTime UploadedAt { get; init; }
    public int LinkCount { get; init; }
    public string? Description { get; init; }
}
