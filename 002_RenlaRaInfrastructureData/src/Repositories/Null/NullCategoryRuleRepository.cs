/*
 * Serves ICategoryRuleRepository with no backing store: each read completes at once with null, an
 * empty list, false or zero, and each write is discarded. The list queries use Array.Empty, which
 * fits the IReadOnlyList return type without allocating a new array. Because nothing is
 * remembered, the rule set always looks empty to a categorization step that reads it.
 */
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Infrastructure.Data.Repositories.Null;

public class NullCategoryRuleRepository : ICategoryRuleRepository
{
    /// <summary>
    /// Null for any id, so callers must handle a missing rule.
    /// </summary>
    public Task<CategoryRule> GetByIdAsync(CategoryRuleId id, CancellationToken ct = default) => Task.FromResult<CategoryRule>(null);
    public Task<IEnumerable<CategoryRule>> GetAllAsync(CancellationToken ct = default) => Task.FromResult(Enumerable.Empty<CategoryRule>());
    /// <summary>
    /// Completes without storing anything, so GetEnabledRulesAsync still returns no rules
    /// afterwards.
    /// </summary>
    public Task AddAsync(CategoryRule entity, CancellationToken ct = default) => Task.CompletedTask;
    public Task UpdateAsync(CategoryRule entity, CancellationToken ct = default) => Task.CompletedTask;
    public Task DeleteAsync(CategoryRule entity, CancellationToken ct = default) => Task.CompletedTask;
    public Task<bool> ExistsAsync(CategoryRuleId id, CancellationToken ct = default) => Task.FromResult(false);

    /// <summary>
    /// With no enabled rules returned, a rule-matching pass has nothing to apply.
    /// </summary>
    public Task<IReadOnlyList<CategoryRule>> GetEnabledRulesAsync(CancellationToken ct = default) => Task.FromResult<IReadOnlyList<CategoryRule>>(Array.Empty<CategoryRule>());
    public Task<IReadOnlyList<CategoryRule>> GetAllOrderedByPriorityAsync(CancellationToken ct = default) => Task.FromResult<IReadOnlyList<CategoryRule>>(Array.Empty<CategoryRule>());
    public Task<IReadOnlyList<CategoryRule>> GetByTypeAsync(CategoryRuleType ruleType, CancellationToken ct = default) => Task.FromResult<IReadOnlyList<CategoryRule>>(Array.Empty<CategoryRule>());
    /// <summary>
    /// False lets any rule name pass a uniqueness check.
    /// </summary>
    public Task<bool> ExistsWithNameAsync(string name, CategoryRuleId? excludeRuleId = null, CancellationToken ct = default) => Task.FromResult(false);
    /// <summary>
    /// Zero stands for the highest priority, so a caller that numbers a new rule as max plus one
    /// gives it 1.
    /// </summary>
    public Task<int> GetMaxPriorityAsync(CancellationToken ct = default) => Task.FromResult(0);
    public Task<IReadOnlyList<CategoryRule>> GetByCategoryAsync(CategoryId categoryId, CancellationToken ct = default) => Task.FromResult<IReadOnlyList<CategoryRule>>(Array.Empty<CategoryRule>());
}
