using RenlaRa.Application.Common;

namespace RenlaRa.Application.Statements.Queries.GetStatementContent;

/// <summary>
/// Query to retrieve statement file content.
/// </summary>
public record GetStatementContentQuery(Guid StatementId) : IQuery<byte[]>;
