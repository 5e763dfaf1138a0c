/*
 * Carries one statement line's fields, with its raw source text, for query results.
 */
namespace RenlaRa.Application.Statements.Queries.GetStatementWithLines;

public record StatementLineDto(
    Guid Id,
    int LineNumber,
    DateOnly Date,
    string Description,
    decimal Amount,
    string? TransactionType,
    string RawLine,
    bool IsInstallment);
