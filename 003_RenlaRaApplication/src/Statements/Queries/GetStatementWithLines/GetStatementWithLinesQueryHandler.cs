/*
 * Loads a statement with its lines through the repository's lines-aware lookup and maps both into
 * DTOs, returning null when the id matches nothing. Lines are sorted by line number before
 * mapping, so the result order does not depend on how the repository loaded them.
 */
using MediatR;
using RenlaRa.Domain.Statements;

namespace RenlaRa.Application.Statements.Queries.GetStatementWithLines;

public class GetStatementWithLinesQueryHandler : IRequestHandler<GetStatementWithLinesQuery, StatementWithLinesDto?>
{
    private readonly IStatementRepository _statementRepository;

    public GetStatementWithLinesQueryHandler(IStatementRepository statementRepository)
    {
        _statementRepository = statementRepository;
    }

    public async Task<StatementWithLinesDto?> Handle(GetStatementWithLinesQuery query, CancellationToken cancellationToken)
    {
        var statementId = StatementId.From(query.StatementId);
        var statement = await _statementRepository.GetWithLinesAsync(statementId, cancellationToken);

        if (statement is null)
            return null;

        var lines = statement.Lines
            .OrderBy(l => l.LineNumber)
            .Select(l => new StatementLineDto(
                l.Id.Value,
                l.LineNumber,
                l.Date,
                l.Description,
                l.Amount,
                l.TransactionType,
                l.RawLine,
                l.IsInstallment))
            .ToList();

        // Balances are reduced to their Amount: BeginningBalance stays null when the statement has
        // none, while EndingBalance is read without a null check.
        return new StatementWithLinesDto(
            statement.Id.Value,
            statement.AccountId.Value,
            statement.PeriodStart,
            statement.PeriodEnd,
            statement.EndingBalance.Amount,
            statement.BeginningBalance?.Amount,
            statement.FileName,
            statement.ContentType,
            statement.IsParsed,
            statement.ParsedLineCount,
            lines);
    }
}
