/*
 * Lists the attachments of one entity, named by its entity type and Guid, and maps each one to a
 * summary DTO instead of the full DTO.
 */
using MediatR;
using RenlaRa.Application.Attachments.DTOs;
using RenlaRa.Application.Attachments.Mappings;
using RenlaRa.Application.Common;
using RenlaRa.Domain.Attachments;

namespace RenlaRa.Application.Attachments.Queries.GetAttachmentsByEntity;

public record GetAttachmentsByEntityQuery(AttachmentEntityType EntityType, Guid EntityId) : IQuery<IReadOnlyList<AttachmentSummaryDto>>;

public class GetAttachmentsByEntityQueryHandler : IRequestHandler<GetAttachmentsByEntityQuery, IReadOnlyList<AttachmentSummaryDto>>
{
    private readonly IAttachmentRepository _attachmentRepository;

    public GetAttachmentsByEntityQueryHandler(IAttachmentRepository attachmentRepository)
    {
        _attachmentRepository = attachmentRepository;
    }

    public async Task<IReadOnlyList<AttachmentSummaryDto>> Handle(GetAttachmentsByEntityQuery query, CancellationToken cancellationToken)
    {
        // The repository does the matching on entity type and id, and the handler adds no
        // filtering of its own.
        var attachments = await _attachmentRepository.GetByEntityAsync(
            query.EntityType, query.EntityId, cancellationToken);
        // Maps each attachment to a summary DTO; an entity with no attachments gives an empty
        // list.
        return attachments.Select(a => a.ToSummaryDto()).ToList();
    }
}
