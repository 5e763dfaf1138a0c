using RenlaRa.Application.AI.DTOs;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.AI.Rules;

/// <summary>
/// Base for the hand-written local rules: finds the rule's category among the available ones,
/// tests the payee against patterns and builds the match carrying the rule's name.
/// </summary>
public abstract class CategorizationRuleBase : ICategorizationRule
{
    public abstract string Name { get; }
    public abstract int Priority { get; }
    public virtual bool IsEnabled => true;

    public abstract Task<RuleMatch?> EvaluateAsync(TransactionContext context, CancellationToken ct = default);

    /// <summary>
    /// The category named by the keyword: an exact name first, then a path segment, then a
    /// category listing the keyword among its own keywords, then a name containing it.
    /// </summary>
    protected static CategoryInfo? FindCategoryByKeyword(IReadOnlyList<CategoryInfo> categories, string keyword)
    {
        if (string.IsNullOrWhiteSpace(keyword) || categories.Count == 0)
            return null;

        return categories.FirstOrDefault(c => string.Equals(c.Name, keyword, StringComparison.OrdinalIgnoreCase))
            ?? categories.FirstOrDefault(c => c.FullPath
                .Split(':', StringSplitOptions.TrimEntries)
                .Any(s => string.Equals(s, keyword, StringComparison.OrdinalIgnoreCase)))
            ?? categories.FirstOrDefault(c => c.Keywords?.Any(k => string.Equals(k, keyword, StringComparison.OrdinalIgnoreCase)) == true)
            ?? categories.FirstOrDefault(c => c.Name.Contains(keyword, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// True when the payee (cleaned or original) or the memo contains any of the patterns.
    /// </summary>
    protected static bool PayeeContainsAny(TransactionContext context, IEnumerable<string> patterns)
    {
        string?[] texts = [context.PayeeName, context.OriginalPayee, context.Memo];
        return patterns.Any(p => !string.IsNullOrEmpty(p)
            && texts.Any(t => t?.Contains(p, StringComparison.OrdinalIgnoreCase) == true));
    }

    /// <summary>
    /// The business type this payee was most often given before; personal when it has no history.
    /// </summary>
    protected static BusinessType InferBusinessType(TransactionContext context)
    {
        if (context.PayeeHistory is not { Count: > 0 } history)
            return BusinessType.Personal;

        return history
            .GroupBy(h => h.BusinessType)
            .OrderByDescending(g => g.Sum(h => h.Count))
            .First().Key;
    }

    protected RuleMatch CreateMatch(CategoryInfo category, BusinessType businessType, decimal confidence, string reasoning) => new()
    {
        CategoryId = category.Id,
        CategoryName = category.Name,
        CategoryPath = category.FullPath,
        BusinessType = businessType,
        Confidence = confidence,
        Reasoning = reasoning,
        RuleName = Name
    };
}
