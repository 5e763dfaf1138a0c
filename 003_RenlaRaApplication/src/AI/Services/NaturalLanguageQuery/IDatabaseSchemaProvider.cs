namespace RenlaRa.Application.AI.Services.NaturalLanguageQuery;

/// <summary>
/// Provides database schema information for NL AI prompts.
/// </summary>
public interface IDatabaseSchemaProvider
{
    /// <summary>
    /// Synchronous and parameterless, so the schema text must be producible without I/O per call.
    /// </summary>
    string GetSimplifiedSchema();
}
