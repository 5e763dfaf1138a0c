/*
 * Asks for a statement file to be stored for an account and period along with its ending balance;
 * handling it returns the new statement's Guid.
 */
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Statements.Commands.UploadStatement;

public record UploadStatementCommand(
    Guid AccountId,
    DateOnly PeriodStart,
    DateOnly PeriodEnd,
    decimal EndingBalance,
    string FileName,
    string ContentType,
    byte[] FileContent) : ICommand<Guid>;
