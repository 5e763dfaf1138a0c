/*
 * Looks up one statement parser by id and returns its version history as DTOs, ordered from newest
 * version number to oldest. A parser that cannot be found raises NotFoundException rather than
 * producing an empty list.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.StatementExtractor.DTOs;
using RenlaRa.Domain.StatementExtractor;

namespace RenlaRa.Application.StatementExtractor.Queries.GetParserVersions;

public record GetParserVersionsQuery(Guid ParserId) : IQuery<IReadOnlyList<ParserVersionDto>>;

public class GetParserVersionsQueryHandler : IRequestHandler<GetParserVersionsQuery, IReadOnlyList<ParserVersionDto>>
{
    private readonly IStatementParserRepository _repository;

    public GetParserVersionsQueryHandler(IStatementParserRepository repository)
    {
        _repository = repository;
    }

    public async Task<IReadOnlyList<ParserVersionDto>> Handle(GetParserVersionsQuery query, CancellationToken cancellationToken)
    {
        // The raw Guid from the query is wrapped in the typed id that the repository lookup takes.
        var id = new StatementParserId(query.ParserId);
        var parser = await _repository.GetByIdAsync(id, cancellationToken)
            ?? throw new NotFoundException("StatementParser", query.ParserId);

        // Versions are sorted by number descending, so versions 1, 3, 2 come out as 3, 2, 1. The
        // status enum is flattened to its name string, and ToList materializes the result as a
        // concrete list.
        return parser.Versions
            .OrderByDescending(v => v.VersionNumber)
            .Select(v => new ParserVersionDto
            {
                Id = v.Id.Value,
                VersionNumber = v.VersionNumber,
                Confidence = v.Confidence,
                GeneratedBy = v.GeneratedBy,
                StatusAtCreation = v.StatusAtCreation.ToString(),
                IsActive = v.IsActive,
                RollbackReason = v.RollbackReason,
                CreatedAt = v.CreatedAt
            })
            .ToList();
    }
}
