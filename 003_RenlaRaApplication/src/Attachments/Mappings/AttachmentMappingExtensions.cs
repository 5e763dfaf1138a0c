/*
 * Projects domain attachments and their links into application-layer DTOs by copying properties
 * one for one. Strongly typed ids are unwrapped to their Guid through .Value. The full ToDto maps
 * each link through the AttachmentLink overload further down. ToSummaryDto gives a lighter shape
 * that keeps a link count but no link list.
 */
namespace RenlaRa.Application.Attachments.Mappings;

using RenlaRa.Application.Attachments.DTOs;
using RenlaRa.Domain.Attachments;

public static class AttachmentMappingExtensions
{
    public static AttachmentDto ToDto(this Attachment attachment)
    {
        // ToList copies the mapped links into a new list at mapping time, so the DTO does not keep
        // a deferred query over the domain collection. LinkCount and Links are both read from the
        // same attachment.Links.
        return new AttachmentDto
        {
            Id = attachment.Id.Value,
            FileName = attachment.FileName,
            FileExtension = attachment.FileExtension,
            MimeType = attachment.MimeType,
            FileSize = attachment.FileSize,
            FormattedFileSize = attachment.FormattedFileSize,
            StoragePath = attachment.StoragePath,
            ThumbnailPath = attachment.ThumbnailPath,
            ThumbnailContentHash = attachment.ThumbnailContentHash,
            ContentHash = attachment.ContentHash,
            SourceType = attachment.SourceType,
            Url = attachment.Url,
            Description = attachment.Description,
            UploadedAt = attachment.UploadedAt,
            OcrText = attachment.OcrText,
            OcrProcessedAt = attachment.OcrProcessedAt,
            IsDeleted = attachment.IsDeleted,
            DeletedAt = attachment.DeletedAt,
            IsImage = attachment.IsImage,
            IsPdf = attachment.IsPdf,
            LinkCount = attachment.Links.Count,
            Links = attachment.Links.Select(l => l.ToDto()).ToList()
        };
    }

    /// <summary>
    /// The summary leaves out MimeType, the raw FileSize, ContentHash, SourceType, Url, the OCR and
    /// deletion fields, and the links themselves, keeping only their count.
    /// </summary>
    public static AttachmentSummaryDto ToSummaryDto(this Attachment attachment)
    {
        return new AttachmentSummaryDto
        {
            Id = attachment.Id.Value,
            FileName = attachment.FileName,
            FileExtension = attachment.FileExtension,
            FormattedFileSize = attachment.FormattedFileSize,
            StoragePath = attachment.StoragePath,
            ThumbnailPath = attachment.ThumbnailPath,
            ThumbnailContentHash = attachment.ThumbnailContentHash,
            IsImage = attachment.IsImage,
            IsPdf = attachment.IsPdf,
            UploadedAt = attachment.UploadedAt,
            LinkCount = attachment.Links.Count,
            Description = attachment.Description
        };
    }

    public static AttachmentLinkDto ToDto(this AttachmentLink link)
    {
        // Display names are computed here from the enums, so the DTO carries both the raw value
        // and its text.
        return new AttachmentLinkDto
        {
            Id = link.Id.Value,
            AttachmentId = link.AttachmentId.Value,
            EntityType = link.EntityType,
            EntityTypeName = link.EntityType.ToDisplayName(),
            EntityId = link.EntityId,
            LinkType = link.LinkType,
            LinkTypeName = link.LinkType.ToDisplayName(),
            Notes = link.Notes,
            LinkedAt = link.LinkedAt
        };
    }
}
