using RenlaRa.Application.Common;

namespace RenlaRa.Application.Statements.Commands.SaveStatementParsedLines;

/// <summary>
/// Parsed lines for one statement, with an optional beginning balance amount.
/// </summary>
public record SaveStatementParsedLinesCommand(
    Guid StatementId,
    IReadOnlyList<ParsedLineDto> Lines,
    decimal? BeginningBalance = null) : ICommand;
