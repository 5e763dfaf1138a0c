/*
 * Looks up one attachment by its Guid, loaded with its links, and returns it as a DTO, or null
 * when the repository finds none.
 */
using MediatR;
using RenlaRa.Application.Attachments.DTOs;
using RenlaRa.Application.Attachments.Mappings;
using RenlaRa.Application.Common;
using RenlaRa.Domain.Attachments;

namespace RenlaRa.Application.Attachments.Queries.GetAttachmentById;

public record GetAttachmentByIdQuery(Guid AttachmentId) : IQuery<AttachmentDto?>;

public class GetAttachmentByIdQueryHandler : IRequestHandler<GetAttachmentByIdQuery, AttachmentDto?>
{
    private readonly IAttachmentRepository _attachmentRepository;

    public GetAttachmentByIdQueryHandler(IAttachmentRepository attachmentRepository)
    {
        _attachmentRepository = attachmentRepository;
    }

    public async Task<AttachmentDto?> Handle(GetAttachmentByIdQuery query, CancellationToken cancellationToken)
    {
        // Wraps the raw Guid in the AttachmentId type that the repository takes.
        var id = new AttachmentId(query.AttachmentId);
        var attachment = await _attachmentRepository.GetByIdWithLinksAsync(id, cancellationToken);

        // A missing attachment gives null instead of an exception.
        return attachment?.ToDto();
    }
}
