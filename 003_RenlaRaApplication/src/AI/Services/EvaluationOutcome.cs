using System.Diagnostics.CodeAnalysis;
using RenlaRa.Application.AI.DTOs;

namespace RenlaRa.Application.AI.Services;

/// <summary>
/// Result of evaluating one suggestion: the verdict, why, and on a pass the suggestion to apply
/// (with its category resolved when the provider gave only a name or path).
/// </summary>
public record EvaluationOutcome(
    EvaluationResult Result,
    string Reason,
    CategorizationSuggestionDto? Suggestion = null)
{
    [MemberNotNullWhen(true, nameof(Suggestion))]
    public bool IsPass => Result == EvaluationResult.Pass && Suggestion is not null;
}
