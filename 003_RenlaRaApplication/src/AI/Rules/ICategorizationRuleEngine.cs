using RenlaRa.Application.AI.DTOs;

namespace RenlaRa.Application.AI.Rules;

/// <summary>
/// Interface for a categorization rule.
/// Rules are evaluated in priority order until one matches.
/// </summary>
public interface ICategorizationRule
{
    /// <summary>
    /// Unique name for this rule.
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Priority (0 = highest, evaluated first).
    /// </summary>
    int Priority { get; }

    /// <summary>
    /// Whether this rule is currently enabled.
    /// </summary>
    bool IsEnabled { get; }

    /// <summary>
    /// Evaluates whether this rule matches the given transaction context.
    /// </summary>
    Task<RuleMatch> EvaluateAsync(TransactionContext context, CancellationToken ct = default);
}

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
