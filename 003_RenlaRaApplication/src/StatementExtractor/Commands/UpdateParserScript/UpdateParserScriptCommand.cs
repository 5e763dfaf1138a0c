/*
 * Asks to replace a parser's script, passing its confidence and GeneratedBy value.
 */
using RenlaRa.Application.Common;

namespace RenlaRa.Application.StatementExtractor.Commands.UpdateParserScript;

public record UpdateParserScriptCommand(
    Guid ParserId,
    string ScriptContent,
    double Confidence,
    string GeneratedBy) : ICommand;
