/*
 * Builds a summary of the attachment store from three repository calls awaited one after another:
 * a count, a total byte size and the unlinked attachments. The byte total is also turned into
 * display text.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Domain.Attachments;

namespace RenlaRa.Application.Attachments.Queries.GetAttachmentStats;

public record GetAttachmentStatsQuery : IQuery<AttachmentStatsDto>;

public record AttachmentStatsDto
{
    public int TotalCount { get; init; }
    public long TotalSizeBytes { get; init; }
    /// <summary>
    /// Text form of TotalSizeBytes, produced by Attachment.FormatFileSize from the same total.
    /// </summary>
    public string FormattedTotalSize { get; init; }
    public int UnlinkedCount { get; init; }
}

public class GetAttachmentStatsQueryHandler : IRequestHandler<GetAttachmentStatsQuery, AttachmentStatsDto>
{
    private readonly IAttachmentRepository _attachmentRepository;

    public GetAttachmentStatsQueryHandler(IAttachmentRepository attachmentRepository)
    {
        _attachmentRepository = attachmentRepository;
    }

    public async Task<AttachmentStatsDto> Handle(GetAttachmentStatsQuery query, CancellationToken cancellationToken)
    {
        // Passes false as the count's flag argument.
        var totalCount = await _attachmentRepository.GetCountAsync(false, cancellationToken);
        var totalSize = await _attachmentRepository.GetTotalSizeAsync(cancellationToken);
        // Fetches the unlinked attachments in full only to read their Count for UnlinkedCount.
        var unlinked = await _attachmentRepository.GetUnlinkedAsync(cancellationToken);

        return new AttachmentStatsDto
        {
            TotalCount = totalCount,
            TotalSizeBytes = totalSize,
            FormattedTotalSize = Attachment.FormatFileSize(totalSize),
            UnlinkedCount = unlinked.Count
        };
    }
}
