/*
 * Returns a list of attachment DTOs. It picks one repository lookup from the query's options, can
 * narrow the result by link type in memory, and then maps each attachment to a DTO.
 */
using MediatR;
using RenlaRa.Application.Attachments.DTOs;
using RenlaRa.Application.Attachments.Mappings;
using RenlaRa.Application.Common;
using RenlaRa.Domain.Attachments;

namespace RenlaRa.Application.Attachments.Queries.GetAllAttachments;

public record GetAllAttachmentsQuery(
    bool IncludeDeleted = false,
    AttachmentLinkType? LinkTypeFilter = null,
    string? FileTypeFilter = null,
    string? SearchTerm = null,
    bool? UnlinkedOnly = null) : IQuery<IReadOnlyList<AttachmentDto>>;

public class GetAllAttachmentsQueryHandler : IRequestHandler<GetAllAttachmentsQuery, IReadOnlyList<AttachmentDto>>
{
    private readonly IAttachmentRepository _attachmentRepository;

    public GetAllAttachmentsQueryHandler(IAttachmentRepository attachmentRepository)
    {
        _attachmentRepository = attachmentRepository;
    }

    public async Task<IReadOnlyList<AttachmentDto>> Handle(GetAllAttachmentsQuery query, CancellationToken cancellationToken)
    {
        IEnumerable<Attachment> attachments;

        // The options are checked in a fixed order, and the first one that applies picks the
        // lookup: UnlinkedOnly true, then a non-blank SearchTerm, then a non-blank FileTypeFilter,
        // otherwise all attachments. A query that sets both SearchTerm and FileTypeFilter searches
        // and ignores the file type. IncludeDeleted reaches the repository only in the last case.
        if (query.UnlinkedOnly == true)
        {
            attachments = await _attachmentRepository.GetUnlinkedAsync(cancellationToken);
        }
        else if (!string.IsNullOrWhiteSpace(query.SearchTerm))
        {
            attachments = await _attachmentRepository.SearchAsync(query.SearchTerm, cancellationToken);
        }
        else if (!string.IsNullOrWhiteSpace(query.FileTypeFilter))
        {
            attachments = await _attachmentRepository.GetByFileExtensionAsync(query.FileTypeFilter, cancellationToken);
        }
        else
        {
            attachments = await _attachmentRepository.GetAllAsync(query.IncludeDeleted, cancellationToken);
        }

        // Apply link type filter in-memory if specified
        if (query.LinkTypeFilter.HasValue)
        {
            // Keeps an attachment when at least one of its links has the requested type, and
            // applies on top of whichever lookup ran above.
            attachments = attachments.Where(a => a.Links.Any(l => l.LinkType == query.LinkTypeFilter.Value));
        }

        // ToList runs the deferred filter and mapping once and gives a concrete list.
        return attachments.Select(a => a.ToDto()).ToList();
    }
}
