using RenlaRa.Domain.Chat;

namespace RenlaRa.Application.AI.Services.NaturalLanguageQuery;

/// <summary>
/// Generates insight summaries based on query results.
/// </summary>
public interface IInsightGenerator
{
    /// <summary>
    /// The insight is built from the already executed result, so the query runs before this call.
    /// </summary>
    Task<string> GenerateInsightAsync(string originalQuery, QueryExecutionResult results, AIProvider provider, CancellationToken ct = default);
}
