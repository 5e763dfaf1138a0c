/*
 * Asks to roll back one parser, giving a reason.
 */
using RenlaRa.Application.Common;

namespace RenlaRa.Application.StatementExtractor.Commands.RollbackParser;

public record RollbackParserCommand(Guid ParserId, string Reason) : ICommand;
