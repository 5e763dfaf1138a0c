/*
 * Asks for one statement together with its lines, by statement GUID.
 */
using MediatR;

namespace RenlaRa.Application.Statements.Queries.GetStatementWithLines;

public record GetStatementWithLinesQuery(Guid StatementId) : IRequest<StatementWithLinesDto>;
