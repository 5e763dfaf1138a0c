/*
 * Flat result for a statement and its lines, with balances as plain decimals and Lines in
 * line-number order.
 */
namespace RenlaRa.Application.Statements.Queries.GetStatementWithLines;

public record StatementWithLinesDto(
    Guid Id,
    Guid AccountId,
    DateOnly PeriodStart,
    DateOnly PeriodEnd,
    decimal EndingBalance,
    decimal? BeginningBalance,
    string FileName,
    string ContentType,
    bool IsParsed,
    int ParsedLineCount,
    IReadOnlyList<StatementLineDto> Lines);
