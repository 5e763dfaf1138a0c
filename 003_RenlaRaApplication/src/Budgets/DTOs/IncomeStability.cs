namespace RenlaRa.Application.Budgets.DTOs;

/// <summary>
/// Stability classification of income based on how much the amounts vary
/// </summary>
public enum IncomeStability
{
    /// <summary>
    /// Insufficient means there is too little history to classify, not that variance is low.
    /// </summary>
    VeryStable,
    Stable,
    Variable,
    HighlyVariable,
    Insufficient
}
