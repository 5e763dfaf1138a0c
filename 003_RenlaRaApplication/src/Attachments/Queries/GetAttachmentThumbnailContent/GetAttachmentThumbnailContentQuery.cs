using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Domain.Attachments;
using RenlaRa.Application.Common.Interfaces;

namespace RenlaRa.Application.Attachments.Queries.GetAttachmentThumbnailContent;

/// <summary>
/// Query to read an attachment's JPEG thumbnail bytes from blob storage.
/// Returns null if the attachment has no thumbnail (never was an image/PDF
/// at upload time, or extraction failed).
/// </summary>
public record GetAttachmentThumbnailContentQuery(Guid AttachmentId) : IQuery<byte[]?>;

public class GetAttachmentThumbnailContentQueryHandler : IRequestHandler<GetAttachmentThumbnailContentQuery, byte[]?>
{
    private readonly IAttachmentRepository _attachmentRepository;
    private readonly IFileBlobStore _blobStore;

    public GetAttachmentThumbnailContentQueryHandler(
        IAttachmentRepository attachmentRepository,
        IFileBlobStore blobStore)
    {
        _attachmentRepository = attachmentRepository;
        _blobStore = blobStore;
    }

    public async Task<byte[]?> Handle(GetAttachmentThumbnailContentQuery query, CancellationToken cancellationToken)
    {
        var id = new AttachmentId(query.AttachmentId);
        var attachment = await _attachmentRepository.GetByIdAsync(id, cancellationToken);

        // A missing, deleted or thumbnail-less attachment all return null, so callers cannot tell
        // these cases apart.
        if (attachment == null || attachment.IsDeleted || string.IsNullOrWhiteSpace(attachment.ThumbnailContentHash))
        {
            return null;
        }

        try
        {
            // The thumbnail is addressed by its content hash, not by the attachment id.
            return await _blobStore.ReadAllAsync(attachment.ThumbnailContentHash, cancellationToken);
        }
        catch (FileNotFoundException)
        {
            return null;
        }
    }
}
