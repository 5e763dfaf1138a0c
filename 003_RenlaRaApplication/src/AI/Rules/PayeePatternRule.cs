/*
 * Suggests a category when PayeeContainsAny reports a hit for the configured patterns and the
 * category keyword resolves among the available categories. Business type and confidence are fixed
 * per rule, defaulting to the enum's default value and 0.70. The reason text names the keyword
 * rather than the pattern that hit.
 */
using RenlaRa.Application.AI.DTOs;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.AI.Rules;

/// <summary>
/// Rule that matches specific payee patterns to categories.
/// </summary>
public class PayeePatternRule : CategorizationRuleBase
{
    private readonly string _name;
    private readonly int _priority;
    private readonly string[] _patterns;
    private readonly string _categoryKeyword;
    private readonly BusinessType _businessType;
    private readonly decimal _confidence;

    public PayeePatternRule(
        string name,
        int priority,
        string[] patterns,
        string categoryKeyword,
        BusinessType businessType = default,
        decimal confidence = 0.70m)
    {
        _name = name;
        _priority = priority;
        _patterns = patterns;
        _categoryKeyword = categoryKeyword;
        _businessType = businessType;
        _confidence = confidence;
    }

    public override string Name => _name;
    public override int Priority => _priority;

    public override Task<RuleMatch?> EvaluateAsync(TransactionContext context, CancellationToken ct = default)
    {
        if (!PayeeContainsAny(context, _patterns))
            return Task.FromResult<RuleMatch?>(null);

        var category = FindCategoryByKeyword(context.AvailableCategories, _categoryKeyword);
        // A pattern hit still yields no match if no available category fits the keyword, so the
        // engine moves on to lower-priority rules.
        if (category is null)
            return Task.FromResult<RuleMatch?>(null);

        return Task.FromResult<RuleMatch?>(CreateMatch(
            category,
            _businessType,
            _confidence,
            $"Matched payee pattern for {_categoryKeyword}"));
    }
}
