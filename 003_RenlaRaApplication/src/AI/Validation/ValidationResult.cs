using RenlaRa.Application.AI.DTOs;

namespace RenlaRa.Application.AI.Validation;

/// <summary>
/// Result of validating an AI categorization suggestion.
/// </summary>
public record ValidationResult(
    bool IsValid,
    CategorizationSuggestionDto? Suggestion,
    string? ErrorReason = null);
