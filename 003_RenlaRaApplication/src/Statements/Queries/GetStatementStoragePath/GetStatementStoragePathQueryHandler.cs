/*
 * Loads a statement by id and returns only its storage path, file name and content type, or null
 * when no statement matches.
 */
using MediatR;
using RenlaRa.Domain.Statements;

namespace RenlaRa.Application.Statements.Queries.GetStatementStoragePath;

public class GetStatementStoragePathQueryHandler : IRequestHandler<GetStatementStoragePathQuery, StatementFileInfo?>
{
    private readonly IStatementRepository _statementRepository;

    public GetStatementStoragePathQueryHandler(IStatementRepository statementRepository)
    {
        _statementRepository = statementRepository;
    }

    public async Task<StatementFileInfo?> Handle(GetStatementStoragePathQuery query, CancellationToken cancellationToken)
    {
        var statementId = StatementId.From(query.StatementId);
        var statement = await _statementRepository.GetByIdAsync(statementId, cancellationToken);

        // Only these three fields are copied, and StoragePath may itself be null, so a non-null
        // result does not promise a stored file location.
        return statement is null
            ? null
            : new StatementFileInfo
            {
                StoragePath = statement.StoragePath,
                FileName = statement.FileName,
                ContentType = statement.ContentType
            };
    }
}
