/*
 * Asks to record one success or failure against a parser's usage.
 */
using RenlaRa.Application.Common;

namespace RenlaRa.Application.StatementExtractor.Commands.RecordParserUsage;

public record RecordParserUsageCommand(Guid ParserId, bool Success) : ICommand;
