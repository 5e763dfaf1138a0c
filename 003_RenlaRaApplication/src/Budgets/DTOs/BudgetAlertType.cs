namespace RenlaRa.Application.Budgets.DTOs;

/// <summary>
/// Types of budget alerts
/// </summary>
public enum BudgetAlertType
{
    /// <summary>Budget usage is approaching the limit (75%+)</summary>
    ApproachingLimit,
    /// <summary>Budget has been exceeded (100%+)</summary>
    BudgetExceeded
}
