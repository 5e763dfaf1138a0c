/*
 * Suggests a category when every condition added through WithCondition returns true for the
 * transaction and the category keyword resolves among the available categories. Conditions are
 * added after construction, so chaining must finish before evaluation. Business type, confidence
 * and reasoning are fixed values copied into the match.
 */
using RenlaRa.Application.AI.DTOs;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.AI.Rules;

/// <summary>
/// Rule that combines multiple conditions.
/// </summary>
public class CompositeRule : CategorizationRuleBase
{
    private readonly string _name;
    private readonly int _priority;
    private readonly List<Func<TransactionContext, bool>> _conditions = [];
    private readonly string _categoryKeyword;
    private readonly BusinessType _businessType;
    private readonly decimal _confidence;
    private readonly string _reasoning;

    public CompositeRule(
        string name,
        int priority,
        string categoryKeyword,
        BusinessType businessType,
        decimal confidence,
        string reasoning)
    {
        _name = name;
        _priority = priority;
        _categoryKeyword = categoryKeyword;
        _businessType = businessType;
        _confidence = confidence;
        _reasoning = reasoning;
    }

    public override string Name => _name;
    public override int Priority => _priority;

    /// <summary>
    /// Returns the same instance so calls can be chained, and conditions keep the order in which
    /// they were added.
    /// </summary>
    public CompositeRule WithCondition(Func<TransactionContext, bool> condition)
    {
        _conditions.Add(condition);
        return this;
    }

    /// <summary>
    /// All stops at the first failing condition, and with no conditions it returns true. An empty
    /// rule therefore matches any transaction whose keyword resolves.
    /// </summary>
    public override Task<RuleMatch?> EvaluateAsync(TransactionContext context, CancellationToken ct = default)
    {
        // All conditions must pass
        if (!_conditions.All(c => c(context)))
            return Task.FromResult<RuleMatch?>(null);

        var category = FindCategoryByKeyword(context.AvailableCategories, _categoryKeyword);
        if (category is null)
            return Task.FromResult<RuleMatch?>(null);

        return Task.FromResult<RuleMatch?>(CreateMatch(category, _businessType, _confidence, _reasoning));
    }
}
