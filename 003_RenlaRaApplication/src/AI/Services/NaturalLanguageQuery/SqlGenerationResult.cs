/*
 * Outcome of producing SQL: success flag, optional SQL text, optional error message.
 */
namespace RenlaRa.Application.AI.Services.NaturalLanguageQuery;

public record SqlGenerationResult(
    bool Success,
    string? Sql,
    string? ErrorMessage);
