using MediatR;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Attachments;

namespace RenlaRa.Application.Attachments.Commands.DeleteAttachment;

public class DeleteAttachmentCommandHandler : IRequestHandler<DeleteAttachmentCommand>
{
    private readonly IAttachmentRepository _attachmentRepository;
    private readonly IFileBlobStore _blobStore;
    private readonly IAttachmentStorageService _storageService;
    private readonly IBlobReferenceChecker _referenceChecker;
    private readonly IUnitOfWork _unitOfWork;

    public DeleteAttachmentCommandHandler(
        IAttachmentRepository attachmentRepository,
        IFileBlobStore blobStore,
        IAttachmentStorageService storageService,
        IBlobReferenceChecker referenceChecker,
        IUnitOfWork unitOfWork)
    {
        _attachmentRepository = attachmentRepository;
        _blobStore = blobStore;
        _storageService = storageService;
        _referenceChecker = referenceChecker;
        _unitOfWork = unitOfWork;
    }

    /// <summary>
    /// Permanent deletion removes the row and then stored bytes that nothing else uses; soft
    /// deletion only marks the attachment and keeps all stored content.
    /// </summary>
    public async Task Handle(DeleteAttachmentCommand command, CancellationToken cancellationToken)
    {
        var attachmentId = new AttachmentId(command.AttachmentId);
        var attachment = await _attachmentRepository.GetByIdAsync(attachmentId, cancellationToken);

        if (attachment is null)
            throw new NotFoundException(nameof(Attachment), command.AttachmentId);

        if (command.PermanentDelete)
        {
            // Capture the hashes and thumbnail path BEFORE deleting the row,
            // since the entity's properties won't be accessible afterward.
            var contentHash = attachment.ContentHash;
            var thumbnailContentHash = attachment.ThumbnailContentHash;
            var thumbnailPath = attachment.ThumbnailPath;

            // Order matters for dedup safety: hard-delete the Attachment row FIRST, then
            // check whether the blob is still referenced. If another row still points at
            // this ContentHash, IsReferencedAsync returns true and we leave the bytes
            // alone — the orphan-question is about the blob, not this row.
            await _attachmentRepository.DeleteAsync(attachment, cancellationToken);
            // Saving before the reference check matters: until this commit the deleted row would
            // still count as a reference and keep its own blob alive.
            await _unitOfWork.SaveChangesAsync(cancellationToken);

            // Only delete blobs now unreferenced. Thumbnail blob is content-addressed
            // too, so it's checked independently.
            var contentBlobDeleted = false;
            // A blank or null hash means no stored content to release, so the blob store is not
            // called.
            if (!string.IsNullOrWhiteSpace(contentHash))
            {
                contentBlobDeleted = await _blobStore.DeleteIfUnreferencedAsync(
                    contentHash, _referenceChecker.IsReferencedAsync, cancellationToken);
            }

            if (!string.IsNullOrWhiteSpace(thumbnailContentHash))
            {
                // The result is ignored; whether the thumbnail blob survives does not affect the
                // file cleanup below.
                await _blobStore.DeleteIfUnreferencedAsync(
                    thumbnailContentHash, _referenceChecker.IsReferencedAsync, cancellationToken);
            }

            // Only clean up the thumbnail file when the parent blob was actually removed.
            if (contentBlobDeleted && !string.IsNullOrWhiteSpace(thumbnailPath))
            {
                _storageService.DeleteFile(thumbnailPath);
            }
        }
        else
        {
            // Soft delete goes through UpdateAsync, not DeleteAsync, so the row and its blobs
            // remain.
            attachment.Delete();
            await _attachmentRepository.UpdateAsync(attachment, cancellationToken);
            await _unitOfWork.SaveChangesAsync(cancellationToken);
        }
    }
}
