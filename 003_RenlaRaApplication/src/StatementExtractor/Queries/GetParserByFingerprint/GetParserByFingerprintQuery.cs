/*
 * Looks up one parser by its bank fingerprint and returns it as a DTO, or null when the repository
 * finds none. The mapping method is internal and static, and GetAllParsersQueryHandler reuses it
 * so single and bulk reads match.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.StatementExtractor.DTOs;
using RenlaRa.Domain.StatementExtractor;

namespace RenlaRa.Application.StatementExtractor.Queries.GetParserByFingerprint;

public record GetParserByFingerprintQuery(string Fingerprint) : IQuery<StatementParserDto?>;

public class GetParserByFingerprintQueryHandler : IRequestHandler<GetParserByFingerprintQuery, StatementParserDto?>
{
    private readonly IStatementParserRepository _repository;

    public GetParserByFingerprintQueryHandler(IStatementParserRepository repository)
    {
        _repository = repository;
    }

    public async Task<StatementParserDto?> Handle(GetParserByFingerprintQuery query, CancellationToken cancellationToken)
    {
        var parser = await _repository.GetByFingerprintAsync(query.Fingerprint, cancellationToken);

        // A missing parser is reported as null rather than an exception, so callers must check the
        // result.
        if (parser == null)
            return null;

        return MapToDto(parser);
    }

    /// <summary>
    /// Id is unwrapped through .Value and Status becomes the enum member's name. The script text is
    /// never copied: HasScript only records whether ActiveScriptContent is non-null, so the DTO
    /// stays small.
    /// </summary>
    internal static StatementParserDto MapToDto(StatementParser parser)
    {
        return new StatementParserDto
        {
            Id = parser.Id.Value,
            BankName = parser.BankName,
            BankFingerprint = parser.BankFingerprint,
            AccountType = parser.AccountType,
            Status = parser.Status.ToString(),
            ActiveVersionNumber = parser.ActiveVersionNumber,
            Confidence = parser.Confidence,
            UsageCount = parser.UsageCount,
            SuccessCount = parser.SuccessCount,
            SuccessRate = parser.SuccessRate,
            AzureBlobUrl = parser.AzureBlobUrl,
            PublishedAt = parser.PublishedAt,
            LastDownloadedAt = parser.LastDownloadedAt,
            Notes = parser.Notes,
            HasScript = parser.ActiveScriptContent != null,
            CreatedAt = parser.CreatedAt,
            ModifiedAt = parser.ModifiedAt
        };
    }
}
