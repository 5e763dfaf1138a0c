namespace RenlaRa.Application.Budgets.DTOs;

/// <summary>
/// Raised when the set of active budget alerts changes: the alerts just added and the count now active.
/// </summary>
public class BudgetAlertChangedEventArgs : EventArgs
{
    public IReadOnlyList<BudgetAlertDto> NewAlerts { get; }
    public int AlertCount { get; }

    public BudgetAlertChangedEventArgs(IReadOnlyList<BudgetAlertDto> newAlerts, int alertCount)
    {
        NewAlerts = newAlerts;
        AlertCount = alertCount;
    }
}
