using RenlaRa.Application.Budgets.DTOs;

namespace RenlaRa.Application.Common.Interfaces;

/// <summary>
/// Service for managing budget alerts and notifications.
/// </summary>
public interface IBudgetAlertService
{
    /// <summary>
    /// Gets the current list of active alerts.
    /// </summary>
    IReadOnlyList<BudgetAlertDto> ActiveAlerts { get; }

    /// <summary>
    /// Checks if there are any unread alerts (warnings or critical).
    /// </summary>
    bool HasAlerts { get; }

    /// <summary>
    /// Gets the number of alerts requiring attention.
    /// </summary>
    int AlertCount { get; }

    /// <summary>
    /// Checks for new alerts based on current budget status.
    /// </summary>
    Task<IReadOnlyList<BudgetAlertDto>> CheckForAlertsAsync();

    /// <summary>
    /// Marks an alert as dismissed.
    /// </summary>
    void DismissAlert(Guid alertId);

    /// <summary>
    /// Dismisses all alerts for a category.
    /// </summary>
    void DismissAlertsForCategory(Guid categoryId);

    /// <summary>
    /// Clears all dismissed alerts and refreshes.
    /// </summary>
    void Reset();

    /// <summary>
    /// Event raised when alerts are updated.
    /// </summary>
    event EventHandler<BudgetAlertChangedEventArgs>? AlertsChanged;
}
