/*
 * Request to link an existing statement to a reconciliation by raw identifiers.
 */
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Statements.Commands.AttachStatement;

public record AttachStatementCommand(
    Guid ReconciliationId,
    Guid StatementId) : ICommand;
