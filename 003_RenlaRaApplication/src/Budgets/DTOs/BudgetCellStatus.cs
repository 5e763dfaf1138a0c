namespace RenlaRa.Application.Budgets.DTOs;

/// <summary>
/// Status indicator for a budget usage cell
/// </summary>
public enum BudgetCellStatus
{
    /// <summary>
    /// NoData is distinct from UnderBudget so empty months are not shown as favourable.
    /// </summary>
    NoData,
    UnderBudget,
    NearLimit,
    OverBudget,
    OnTarget
}
