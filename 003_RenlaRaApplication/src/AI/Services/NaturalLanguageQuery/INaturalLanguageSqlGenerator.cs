using RenlaRa.Domain.Chat;

namespace RenlaRa.Application.AI.Services.NaturalLanguageQuery;

/// <summary>
/// Generates SQL queries from natural language input using cloud or local AI.
/// </summary>
public interface INaturalLanguageSqlGenerator
{
    /// <summary>
    /// The schema is passed in by the caller rather than fetched here, typically from
    /// IDatabaseSchemaProvider.
    /// </summary>
    Task<SqlGenerationResult> GenerateSqlAsync(string userQuery, string schema, AIProvider provider, CancellationToken cancellationToken = default);
}
