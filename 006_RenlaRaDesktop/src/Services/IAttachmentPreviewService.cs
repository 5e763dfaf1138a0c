/*
 * Declares an asynchronous preview of a list of attachment summaries.
 */
using RenlaRa.Application.Attachments.DTOs;

namespace RenlaRa.Desktop.Services;

public interface IAttachmentPreviewService
{
    Task PreviewAttachmentsAsync(IReadOnlyList<AttachmentSummaryDto> attachments);
}
