using RenlaRa.Domain.Common;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Domain.Categorization;


/// <summary>
/// Repository interface for managing transaction category rules.
/// </summary>
public interface ICategoryRuleRepository : IRepository<CategoryRule, CategoryRuleId>
{
    /// <summary>
    /// Gets all enabled rules, ordered by priority (highest first).
    /// </summary>
    Task<IReadOnlyList<CategoryRule>> GetEnabledRulesAsync(CancellationToken ct = default);

    /// <summary>
    /// Gets all rules ordered by priority (highest first).
    /// </summary>
    Task<IReadOnlyList<CategoryRule>> GetAllOrderedByPriorityAsync(CancellationToken ct = default);

    /// <summary>
    /// Gets rules by type.
    /// </summary>
    Task<IReadOnlyList<CategoryRule>> GetByTypeAsync(CategoryRuleType ruleType, CancellationToken ct = default);

    /// <summary>
    /// Checks if a rule name already exists (for validation).
    /// </summary>
    Task<bool> ExistsWithNameAsync(string name, CategoryRuleId? excludeRuleId = null, CancellationToken ct = default);

    /// <summary>
    /// Gets the maximum priority value currently in use.
    /// Returns 0 if no rules exist.
    /// </summary>
    Task<int> GetMaxPriorityAsync(CancellationToken ct = default);

    /// <summary>
    /// Gets all rules that assign a specific category.
    /// </summary>
    Task<IReadOnlyList<CategoryRule>> GetByCategoryAsync(CategoryId categoryId, CancellationToken ct = default);
}
