namespace RenlaRa.Application.AI.Services.NaturalLanguageQuery;

/// <summary>
/// Result of SQL validation
/// </summary>
public record SqlValidationResult(
    bool IsValid,
    string? Error,
    string? SanitizedSql);
