/*
 * Lists the documents attached to an account. It loads the attachments for that account from the
 * repository, then emits one DTO per link that points back at the same account. An attachment
 * linked to the account twice therefore yields two entries, and its links to other entities are
 * dropped. The display category comes from the link type, and FormatFileSize turns the raw byte
 * count into readable text.
 */
using MediatR;
using RenlaRa.Application.Loans.DTOs;
using RenlaRa.Domain.Attachments;

namespace RenlaRa.Application.Loans.Queries.GetLoanDocuments;

public class GetLoanDocumentsQueryHandler : IRequestHandler<GetLoanDocumentsQuery, IReadOnlyList<LoanDocumentDto>>
{
    private readonly IAttachmentRepository _attachmentRepository;

    public GetLoanDocumentsQueryHandler(IAttachmentRepository attachmentRepository)
    {
        _attachmentRepository = attachmentRepository;
    }

    public async Task<IReadOnlyList<LoanDocumentDto>> Handle(GetLoanDocumentsQuery query, CancellationToken cancellationToken)
    {
        var attachments = await _attachmentRepository.GetByEntityAsync(AttachmentEntityType.Account, query.AccountId, cancellationToken);
        var documents = new List<LoanDocumentDto>();

        foreach (var attachment in attachments)
        {
            foreach (var link in attachment.Links)
            {
                // The repository returns whole attachments, whose Links may also name other
                // entities; only links back to this exact account become rows.
                if (link.EntityType == AttachmentEntityType.Account && link.EntityId == query.AccountId)
                {
                    documents.Add(new LoanDocumentDto
                    {
                        AttachmentId = attachment.Id.Value,
                        AttachmentLinkId = link.Id.Value,
                        LinkType = link.LinkType,
                        CategoryName = link.LinkType.ToDisplayName(),
                        FileName = attachment.FileName,
                        FileExtension = attachment.FileExtension,
                        FileSize = attachment.FileSize,
                        FormattedFileSize = FormatFileSize(attachment.FileSize),
                        UploadedAt = attachment.UploadedAt
                    });
                }
            }
        }

        return documents;
    }

    private static string FormatFileSize(long bytes)
    {
        // Thresholds are binary with one decimal, and MB is the top unit: 1023 gives "1023 B",
        // 1536 gives "1.5 KB", and 1048576 is not below the second bound, so it gives "1.0 MB".
        return bytes switch
        {
            < 1024 => $"{bytes} B",
            < 1048576 => $"{bytes / 1024.0:F1} KB",
            _ => $"{bytes / 1048576.0:F1} MB"
        };
    }
}
