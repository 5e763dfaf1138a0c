/*
 * Stores uploaded file bytes in a content-addressed blob store and returns the ID of an attachment
 * record for them. The blob is written first, and its returned hash is used to look up an existing
 * non-deleted attachment. If one is found, the handler adds a missing entity link and reuses that
 * record. Otherwise it creates a new record with an optional description, thumbnail and entity
 * link. The repository change is committed through the unit of work.
 */
using MediatR;

using Microsoft.Extensions.Logging;

using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Attachments;

namespace RenlaRa.Application.Attachments.Commands.UploadAttachment;

public class UploadAttachmentCommandHandler : IRequestHandler<UploadAttachmentCommand, Guid>
{
    private readonly IAttachmentRepository _attachmentRepository;
    private readonly IFileBlobStore _blobStore;
    private readonly IThumbnailService _thumbnailService;
    private readonly IUnitOfWork _unitOfWork;

    public UploadAttachmentCommandHandler(
        IAttachmentRepository attachmentRepository,
        IFileBlobStore blobStore,
        IThumbnailService thumbnailService,
        IUnitOfWork unitOfWork)
    {
        _attachmentRepository = attachmentRepository;
        _blobStore = blobStore;
        _thumbnailService = thumbnailService;
        _unitOfWork = unitOfWork;
    }

    public async Task<Guid> Handle(UploadAttachmentCommand command, CancellationToken cancellationToken)
    {
        var request = command.Request;
        // GetExtension keeps the leading dot, and this lowercases it, so "Scan.PDF" gives ".pdf".
        // A name without an extension gives an empty string, and the storage path is then the hash
        // alone.
        var fileExtension = Path.GetExtension(request.FileName).ToLowerInvariant();

        // Compute hash and store in blob storage FIRST
        var contentHash = await _blobStore.PutAsync(request.Content, fileExtension, cancellationToken);
        // For a hash "abc" and ".pdf", the storage path is "abc.pdf".
        var storagePath = contentHash + fileExtension;

        // Check for existing attachment with same content hash (deduplication)
        var existing = await _attachmentRepository.FindByContentHashAsync(contentHash, cancellationToken);
        // Deleted matches are ignored, so re-uploading content whose attachment was deleted
        // creates a new record.
        if (existing is not null && !existing.IsDeleted)
        {
            // Link the existing attachment to the provided entity if specified
            if (request.EntityType.HasValue && request.EntityId.HasValue &&
                !existing.IsLinkedTo(request.EntityType.Value, request.EntityId.Value))
            {
                // A link is added only when both entity type and ID are given and no link to that
                // entity exists yet. This keeps repeated uploads from creating duplicate links.
                existing.LinkToEntity(
                    request.EntityType.Value,
                    request.EntityId.Value,
                    request.LinkType ?? AttachmentLinkType.Supporting);

                await _attachmentRepository.UpdateAsync(existing, cancellationToken);
                // Changes are saved only when a link was added. A plain duplicate upload writes no
                // database changes, although the blob was already put.
                await _unitOfWork.SaveChangesAsync(cancellationToken);
            }
            return existing.Id.Value;
        }

        // Create attachment record
        var attachment = Attachment.Create(
            fileName: request.FileName,
            mimeType: request.MimeType,
            fileSizeBytes: request.Content.Length,
            storagePath: storagePath,
            contentHash: contentHash);

        // A null, empty or whitespace description leaves the new attachment's description unset.
        if (!string.IsNullOrWhiteSpace(request.Description))
            attachment.UpdateDescription(request.Description);

        // Generate and store thumbnail if applicable
        if (_thumbnailService.SupportsThumbnail(attachment.FileExtension))
        {
            // The support check uses the extension from the domain record, not the local
            // fileExtension.
            var thumbnailContent = await _thumbnailService.GenerateThumbnailBytesAsync(request.Content, cancellationToken);
            // A null or empty thumbnail result leaves the thumbnail hash unset. The upload still
            // succeeds.
            if (thumbnailContent is not null && thumbnailContent.Length > 0)
            {
                // Thumbnails are stored as ".jpg" blobs, addressed by their own hash.
                var thumbnailContentHash = await _blobStore.PutAsync(thumbnailContent, ".jpg", cancellationToken);
                attachment.SetThumbnailContentHash(thumbnailContentHash);
            }
        }

        // Link to entity if provided
        if (request.EntityType.HasValue && request.EntityId.HasValue)
        {
            // When no link type is given, the link defaults to Supporting.
            attachment.LinkToEntity(
                request.EntityType.Value,
                request.EntityId.Value,
                request.LinkType ?? AttachmentLinkType.Supporting);
        }

        await _attachmentRepository.AddAsync(attachment, cancellationToken);
        // Nothing is persisted to the database until this save, even though the blobs were written
        // earlier.
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        return attachment.Id.Value;
    }
}
