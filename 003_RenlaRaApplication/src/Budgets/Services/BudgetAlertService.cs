using MediatR;
using RenlaRa.Application.Budgets.DTOs;
using RenlaRa.Application.Budgets.Queries.GetBudgetStatus;
using RenlaRa.Application.Common.Interfaces;

namespace RenlaRa.Application.Budgets.Services;

/// <summary>
/// Implementation of budget alert management service.
/// </summary>
public class BudgetAlertService : IBudgetAlertService
{
    private readonly IMediator _mediator;
    /// <summary>
    /// In-memory state with no locking. Dismissals and cooldowns last only for this instance's
    /// lifetime and assume calls from one thread at a time.
    /// </summary>
    private readonly List<BudgetAlertDto> _activeAlerts = new();
    private readonly HashSet<string> _dismissedAlertKeys = new();
    private readonly HashSet<Guid> _dismissedCategories = new();
    /// <summary>
    /// Keyed the same way as the dismissed keys: category, alert type and month name. Entries are
    /// never removed except by Reset.
    /// </summary>
    private readonly Dictionary<string, DateTime> _lastAlertTimes = new();
    
    public event EventHandler<BudgetAlertChangedEventArgs>? AlertsChanged;
    
    public BudgetAlertService(IMediator mediator)
    {
        _mediator = mediator;
    }
    
    /// <summary>
    /// Get currently active (non-dismissed) alerts.
    /// </summary>
    public IReadOnlyList<BudgetAlertDto> ActiveAlerts => _activeAlerts.AsReadOnly();
    
    /// <summary>
    /// Check if there are any active alerts.
    /// </summary>
    public bool HasAlerts => _activeAlerts.Count > 0;
    
    /// <summary>
    /// Get count of active alerts.
    /// </summary>
    public int AlertCount => _activeAlerts.Count;
    
    /// <summary>
    /// Check for new budget alerts and update the alert list.
    /// </summary>
    public async Task<IReadOnlyList<BudgetAlertDto>> CheckForAlertsAsync()
    {
        // The returned list and the event hold every alert that passed the filters, including ones
        // skipped below as already active.
        var newAlerts = new List<BudgetAlertDto>();
        
        try
        {
            // Get current month budget status
            var today = DateTime.Today;
            // Always checks the current local month and cannot be cancelled.
            var budgetStatus = await _mediator.Send(new GetBudgetStatusQuery(
                Year: today.Year,
                Month: today.Month), CancellationToken.None);
            
            if (budgetStatus == null)
            {
                return newAlerts;
            }
            
            // Check for approaching limit alerts
            foreach (var category in budgetStatus.ApproachingLimit)
            {
                // A category in both lists gets two alerts, because the type is part of the key.
                var alert = CreateAlert(budgetStatus.BudgetId, category, BudgetAlertType.ApproachingLimit, budgetStatus.MonthName);
                if (ShouldShowAlert(alert))
                {
                    newAlerts.Add(alert);
                }
            }
            
            // Check for over budget alerts
            foreach (var category in budgetStatus.OverBudget)
            {
                var alert = CreateAlert(budgetStatus.BudgetId, category, BudgetAlertType.BudgetExceeded, budgetStatus.MonthName);
                if (ShouldShowAlert(alert))
                {
                    newAlerts.Add(alert);
                }
            }
            
            // Add new alerts to the active list
            foreach (var alert in newAlerts)
            {
                // Check if this exact alert already exists
                if (!_activeAlerts.Any(a => GetAlertKey(a) == GetAlertKey(alert)))
                {
                    // Cooldown is recorded only for alerts that are actually added, so a duplicate
                    // doesn't reset the hour.
                    _activeAlerts.Add(alert);
                    RecordAlertShown(alert);
                }
            }
            
            // Notify listeners if there are new alerts
            if (newAlerts.Count > 0)
            {
                AlertsChanged?.Invoke(this, new BudgetAlertChangedEventArgs(
                    newAlerts,
                    AlertCount));
            }
        }
        catch
        {
            // Silently handle errors - alerts are non-critical
        }
        
        return newAlerts;
    }
    
    /// <summary>
    /// Dismiss a specific alert.
    /// </summary>
    public void DismissAlert(Guid alertId)
    {
        var alert = _activeAlerts.FirstOrDefault(a => a.Id == alertId);
        if (alert != null)
        {
            // Dismissal is remembered by key rather than id, so the same category, type and month
            // won't reappear even though each check creates a new id.
            _dismissedAlertKeys.Add(GetAlertKey(alert));
            _activeAlerts.Remove(alert);
            
            AlertsChanged?.Invoke(this, new BudgetAlertChangedEventArgs(
                Array.Empty<BudgetAlertDto>(),
                AlertCount));
        }
    }
    
    /// <summary>
    /// Dismiss all alerts for a specific category.
    /// </summary>
    public void DismissAlertsForCategory(Guid categoryId)
    {
        // Recorded even when nothing is active, so future alerts for this category are suppressed
        // until Reset.
        _dismissedCategories.Add(categoryId);
        var toRemove = _activeAlerts.Where(a => a.CategoryId == categoryId).ToList();
        foreach (var alert in toRemove)
        {
            _activeAlerts.Remove(alert);
        }
        
        if (toRemove.Count > 0)
        {
            AlertsChanged?.Invoke(this, new BudgetAlertChangedEventArgs(
                Array.Empty<BudgetAlertDto>(),
                AlertCount));
        }
    }
    
    /// <summary>
    /// Reset alert state.
    /// </summary>
    public void Reset()
    {
        _dismissedAlertKeys.Clear();
        _dismissedCategories.Clear();
        _lastAlertTimes.Clear();
        _activeAlerts.Clear();
        
        AlertsChanged?.Invoke(this, new BudgetAlertChangedEventArgs(
            Array.Empty<BudgetAlertDto>(),
            0));
    }
    
    private BudgetAlertDto CreateAlert(
        Guid budgetId, 
        BudgetCategoryStatusDto category, 
        BudgetAlertType alertType,
        string monthName)
    {
        return new BudgetAlertDto
        {
            Id = Guid.NewGuid(),
            BudgetId = budgetId,
            CategoryId = category.CategoryId,
            CategoryName = category.CategoryName,
            AlertType = alertType,
            BudgetAmount = category.Budget,
            SpentAmount = category.Spent,
            PercentageSpent = category.PercentageSpent,
            ThresholdPercent = alertType == BudgetAlertType.ApproachingLimit ? 80 : 100,
            MonthName = monthName,
            CreatedAt = DateTime.UtcNow,
            IsDismissed = false
        };
    }
    
    private bool ShouldShowAlert(BudgetAlertDto alert)
    {
        // Check if category is dismissed
        if (_dismissedCategories.Contains(alert.CategoryId))
        {
            return false;
        }
        
        // Check if this specific alert is dismissed
        var key = GetAlertKey(alert);
        if (_dismissedAlertKeys.Contains(key))
        {
            return false;
        }
        
        // Check cooldown period (don't repeat same alert too frequently)
        if (_lastAlertTimes.TryGetValue(key, out var lastAlert))
        {
            // 1 hour cooldown between same alerts
            if (DateTime.UtcNow - lastAlert < TimeSpan.FromHours(1))
            {
                return false;
            }
        }
        
        return true;
    }
    
    private void RecordAlertShown(BudgetAlertDto alert)
    {
        var key = GetAlertKey(alert);
        _lastAlertTimes[key] = DateTime.UtcNow;
    }
    
    private static string GetAlertKey(BudgetAlertDto alert)
    {
        // Month name without the year, so the same month in a later year shares a key with earlier
        // dismissals and cooldowns.
        return $"{alert.CategoryId}_{alert.AlertType}_{alert.MonthName}";
    }
}
