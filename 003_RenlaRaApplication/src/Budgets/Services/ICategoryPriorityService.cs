using RenlaRa.Domain.Budgeting.ValueObjects;

namespace RenlaRa.Application.Budgets.Services;

/// <summary>
/// Service for detecting expense category priority tiers based on spending patterns.
/// </summary>
public interface ICategoryPriorityService
{
    /// <summary>Get priority level (0-3) for a category name via pattern matching.</summary>
    ExpensePriority GetPriority(string categoryName);

    /// <summary>Get expense tier (Essential/Discretionary/Luxury) for a category name.</summary>
    ExpenseTier GetTier(string categoryName);

    /// <summary>Get detection patterns for a specific tier.</summary>
    IReadOnlyList<string> GetPatternsForTier(ExpenseTier tier);
}
