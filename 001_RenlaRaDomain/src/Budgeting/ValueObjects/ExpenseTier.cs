namespace RenlaRa.Domain.Budgeting.ValueObjects;

/// <summary>
/// Budget tier/priority level for a category
/// Used to categorize expenses by importance and allocation priority
/// </summary>
public enum ExpenseTier
{
    /// <summary>
    /// Tier 1: Essential needs (housing, bills, groceries, insurance, transportation)
    /// Highest priority - must be funded first
    /// </summary>
    Essential = 1,

    /// <summary>
    /// Tier 2: Important financial goals (debt payments, savings, investments)
    /// Prioritized with Playdays/Splurges - gets paid on Payday
    /// </summary>
    Important = 2,

    /// <summary>
    /// Tier 3: Savings earmarks (financial cushion, vacation fund, emergency, future goals)
    /// Extends beyond current month - savings categories for long-term planning
    /// </summary>
    Savings = 3,

    /// <summary>
    /// Tier 4: Discretionary spending (Playdays, Splurges)
    /// Prioritized with Important - lowest priority but still gets paid on Payday
    /// </summary>
    Discretionary = 4
}
