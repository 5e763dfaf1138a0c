/*
 * Flat read model for one attachment link on an account, carrying the attachment's own identity
 * and file details, the link's id and type, and a display category and size text derived for it.
 */
using RenlaRa.Domain.Attachments;

namespace RenlaRa.Application.Loans.DTOs;

public record LoanDocumentDto
{
    public Guid AttachmentId { get; init; }
    public Guid AttachmentLinkId { get; init; }
    public AttachmentLinkType LinkType { get; init; }
    public string CategoryName { get; init; } = null!;
    public string FileName { get; init; } = null!;
    public string FileExtension { get; init; } = null!;
    public long FileSize { get; init; }
    public string FormattedFileSize { get; init; } = null!;
    public DateTime UploadedAt { get; init; }
}
