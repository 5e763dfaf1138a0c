/*
 * Outcome of running a query: success flag, rows as column-to-value maps, column names, count,
 * error.
 */
namespace RenlaRa.Application.AI.Services.NaturalLanguageQuery;

public record QueryExecutionResult(
    bool Success,
    List<Dictionary<string, object?>>? Rows,
    string[]? ColumnNames,
    int RowCount,
    string? ErrorMessage);
