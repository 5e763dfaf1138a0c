namespace RenlaRa.Application.AI.Services.NaturalLanguageQuery;

/// <summary>
/// Formats query execution results into human-readable markdown.
/// </summary>
public interface IQueryResultFormatter
{
    /// <summary>
    /// The original query is passed alongside the result so the markdown can refer back to it.
    /// </summary>
    string Format(QueryExecutionResult result, string originalQuery);
}
