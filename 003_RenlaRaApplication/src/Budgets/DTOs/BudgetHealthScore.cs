namespace RenlaRa.Application.Budgets.DTOs;

/// <summary>
/// Overall health score of the user's budget (% allocated)
/// </summary>
public enum BudgetHealthScore
{
    /// <summary>70-80% allocated - optimal range where all money is assigned</summary>
    Excellent,
    /// <summary>50-69% or 81-90% - acceptable but not ideal</summary>
    Good,
    /// <summary>30-49% or 91-99% - needs attention</summary>
    Concerning,
    /// <summary>Less than 30% or over 99% - urgent action needed</summary>
    Critical,
    /// <summary>Cannot calculate - no income data or insufficient history</summary>
    Insufficient
}
