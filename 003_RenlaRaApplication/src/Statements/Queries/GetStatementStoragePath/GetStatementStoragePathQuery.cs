/*
 * Asks where one statement's file is stored, plus its name and content type.
 */
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Statements.Queries.GetStatementStoragePath;

public record GetStatementStoragePathQuery(Guid StatementId) : IQuery<StatementFileInfo>;
