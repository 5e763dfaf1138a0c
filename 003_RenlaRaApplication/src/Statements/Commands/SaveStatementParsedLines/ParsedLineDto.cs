/*
 * Carries one parsed statement line: its number, date, description, amount and transaction type,
 * with optional raw text and an installment flag that defaults to false.
 */
namespace RenlaRa.Application.Statements.Commands.SaveStatementParsedLines;

public record ParsedLineDto(
    int LineNumber,
    DateOnly Date,
    string Description,
    decimal Amount,
    string TransactionType,
    string? RawLine = null,
    bool IsInstallment = false);
