using RenlaRa.Application.AI.DTOs;

namespace RenlaRa.Application.AI.Rules;

// ICategorizationRule is built from ICategorizationRule.cs (its rules return RuleMatch?, higher priority first).

/// <summary>
/// Interface for the categorization rule engine.
/// Evaluates transaction context against priority-ordered rules.
/// </summary>
public interface ICategorizationRuleEngine
{
    /// <summary>
    /// Evaluates all rules in priority order and returns the first match.
    /// Updates TransactionContext.NormalizedPayee with rule-based extraction if found.
    /// Returns a no-match result if no rules match.
    /// </summary>
    Task<CategorizationSuggestionDto> EvaluateAsync(TransactionContext context, CancellationToken ct = default);

    /// <summary>
    /// Gets all registered rules.
    /// </summary>
    IReadOnlyList<ICategorizationRule> Rules { get; }

    /// <summary>
    /// Registers a new rule with the engine.
    /// Rules are automatically sorted by priority.
    /// </summary>
    void RegisterRule(ICategorizationRule rule);

    /// <summary>
    /// Removes a rule by name.
    /// </summary>
    void RemoveRule(string ruleName);
}

/// <summary>
/// Interface for loading dynamic rules from database.
/// </summary>
public interface IDatabaseRuleProvider
{
    /// <summary>
    /// Loads all enabled dynamic categorization rules from database.
    /// Returns rules sorted by priority.
    /// </summary>
    Task<IReadOnlyList<ICategorizationRule>> LoadRulesAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Records that a rule was applied (for effectiveness tracking).
    /// </summary>
    Task RecordRuleApplicationAsync(string ruleName, CancellationToken cancellationToken = default);
}
