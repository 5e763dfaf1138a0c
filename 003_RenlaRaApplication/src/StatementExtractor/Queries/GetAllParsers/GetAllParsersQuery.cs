/*
 * Loads every stored parser in one repository call and maps each one with the fingerprint
 * handler's MapToDto. Both queries therefore return DTOs of the same shape.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.StatementExtractor.DTOs;
using RenlaRa.Application.StatementExtractor.Queries.GetParserByFingerprint;
using RenlaRa.Domain.StatementExtractor;

namespace RenlaRa.Application.StatementExtractor.Queries.GetAllParsers;

public record GetAllParsersQuery : IQuery<IReadOnlyList<StatementParserDto>>;

public class GetAllParsersQueryHandler : IRequestHandler<GetAllParsersQuery, IReadOnlyList<StatementParserDto>>
{
    private readonly IStatementParserRepository _repository;

    public GetAllParsersQueryHandler(IStatementParserRepository repository)
    {
        _repository = repository;
    }

    public async Task<IReadOnlyList<StatementParserDto>> Handle(GetAllParsersQuery query, CancellationToken cancellationToken)
    {
        var parsers = await _repository.GetAllAsync(cancellationToken);
        // ToList runs the mapping before returning, so callers get a filled list rather than a
        // deferred query. An empty repository yields an empty list.
        return parsers
            .Select(GetParserByFingerprintQueryHandler.MapToDto)
            .ToList();
    }
}
