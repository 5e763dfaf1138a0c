using RenlaRa.Application.AI.DTOs;

namespace RenlaRa.Application.AI.Services;

/// <summary>
/// Outcome from evaluating an AI categorization suggestion for quality and validity.
/// </summary>
public enum EvaluationResult
{
    /// <summary>Pass: Suggestion is valid and meets threshold.</summary>
    Pass,

    /// <summary>Fail: Confidence is below the threshold.</summary>
    FailLowConfidence,

    /// <summary>Fail: Guardrail blocked the suggestion (e.g., blocked category).</summary>
    FailGuardrailBlocked,

    /// <summary>Fail: No category was returned by the AI.</summary>
    FailNoCategoryReturned,

    /// <summary>Fail: Category name could not be mapped or found.</summary>
    FailCategoryNotFound,

    /// <summary>Fail: Provider timed out.</summary>
    FailTimeout,

    /// <summary>Fail: Generic provider error.</summary>
    FailError
}

/// <summary>
/// Evaluates AI categorization suggestions for quality and validity.
/// Validates confidence thresholds, category mappings, and guardrail compliance.
/// </summary>
public interface ICategorizationEvaluator
{
    /// <summary>
    /// Evaluates a suggestion against validation criteria.
    /// Checks: confidence threshold, category name mapping, guardrails, timeouts, errors.
    /// Returns detailed outcome with pass/fail status and reason.
    /// </summary>
    Task<EvaluationOutcome> EvaluateAsync(
        CategorizationSuggestionDto suggestion,
        CategorizationContextDto context,
        decimal minConfidence = 0.50m,
        CancellationToken ct = default);

    /// <summary>
    /// Maps an AI provider category name to a normalized category name.
    /// Applies business-type-aware transformations (removing "Business: " prefix for personal, etc.).
    /// </summary>
    string MapCategoryName(string aiCategoryName);
}
