namespace RenlaRa.Application.AI.Services.NaturalLanguageQuery;

/// <summary>
/// Executes generated SQL queries safely against the database.
/// </summary>
public interface INaturalLanguageQueryExecutor
{
    /// <summary>
    /// Takes raw SQL text, so callers are expected to pass it through ISqlQueryValidator first.
    /// </summary>
    Task<QueryExecutionResult> ExecuteAsync(string sql, CancellationToken cancellationToken = default);
}
