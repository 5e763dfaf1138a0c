/*
 * Returns the stored bytes of one attachment. The record is fetched by id, and its content hash is
 * then used as the key to read from the blob store.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Attachments;

namespace RenlaRa.Application.Attachments.Queries.GetAttachmentContent;

public record GetAttachmentContentQuery(Guid AttachmentId) : IQuery<byte[]?>;

public class GetAttachmentContentQueryHandler : IRequestHandler<GetAttachmentContentQuery, byte[]?>
{
    private readonly IAttachmentRepository _attachmentRepository;
    private readonly IFileBlobStore _blobStore;

    public GetAttachmentContentQueryHandler(
        IAttachmentRepository attachmentRepository,
        IFileBlobStore blobStore)
    {
        _attachmentRepository = attachmentRepository;
        _blobStore = blobStore;
    }

    public async Task<byte[]?> Handle(GetAttachmentContentQuery query, CancellationToken cancellationToken)
    {
        var attachment = await _attachmentRepository.GetByIdAsync(new AttachmentId(query.AttachmentId), cancellationToken);

        // A missing record and a record marked IsDeleted both give null, so callers cannot tell
        // them apart and the blob of a deleted attachment is not read.
        if (attachment is null || attachment.IsDeleted)
        {
            return null;
        }

        // Content is keyed by hash, not by attachment id, and the whole blob comes back as one
        // array.
        return await _blobStore.ReadAllAsync(attachment.ContentHash, cancellationToken);
    }
}
