/*
 * Holds the outcome of a batch categorization apply, with factories for a success result with
 * counts or a failure with zero counts and one error.
 */
namespace RenlaRa.Application.Banking.Coordinators;

/// <summary>
/// Result of applying batch categorization decisions.
/// </summary>
public record BatchApplyResult
{
    public int CategorizedCount { get; init; }
    public int PatternsSaved { get; init; }
    /// <summary>
    /// Defaults to an empty list, so a result built without errors holds no null.
    /// </summary>
    public IReadOnlyList<string> Errors { get; init; } = [];

    public static BatchApplyResult Success(int categorized, int patternsSaved = 0) =>
        new() { CategorizedCount = categorized, PatternsSaved = patternsSaved };

    public static BatchApplyResult Error(string error) =>
        new() { CategorizedCount = 0, PatternsSaved = 0, Errors = [error] };
}
