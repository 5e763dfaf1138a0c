namespace RenlaRa.Application.AI.Services.NaturalLanguageQuery;

/// <summary>
/// Validates SQL queries for safety and correctness before execution.
/// </summary>
public interface ISqlQueryValidator
{
    /// <summary>
    /// Synchronous, so validation works on the SQL text alone with no database round trip.
    /// </summary>
    SqlValidationResult Validate(string sql);
}
