/*
 * Presents a single budget alert in a dialog, exposing the loaded BudgetAlertDto as bindable
 * properties that fall back to empty or zero until an alert is loaded. LoadAlert must be called to
 * fill the dialog, and it raises notifications for every derived value. Each command finishes by
 * invoking the OnClose callback. Dismissing asks the alert service to drop this alert or all
 * alerts for its category, while viewing first navigates to the annual budget page.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Application.Budgets.DTOs;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Desktop.Services;

namespace RenlaRa.Desktop.ViewModels.Budgets;

public partial class BudgetAlertDialogViewModel : ViewModelBase
{
    private readonly INavigationService _navigationService;
    private readonly IBudgetAlertService _alertService;

    [ObservableProperty]
    private BudgetAlertDto? _alert;

    public string CategoryName => Alert?.CategoryName ?? string.Empty;
    public string MonthName => Alert?.MonthName ?? string.Empty;
    public decimal BudgetAmount => Alert?.BudgetAmount ?? 0;
    public decimal SpentAmount => Alert?.SpentAmount ?? 0;
    public decimal RemainingAmount => Alert?.RemainingAmount ?? 0;
    public decimal PercentageSpent => Alert?.PercentageSpent ?? 0;
    public bool IsApproachingLimit => Alert?.AlertType == BudgetAlertType.ApproachingLimit;
    public bool IsExceeded => Alert?.AlertType == BudgetAlertType.BudgetExceeded;

    public string AlertTitle => IsExceeded ? "Budget Exceeded" : "Budget Alert";
    /// <summary>
    /// Exceeded alerts omit the percentage. Otherwise PercentageSpent is shown with F0, so 84.6
    /// appears as "85%".
    /// </summary>
    public string AlertMessage => IsExceeded
        ? $"{CategoryName} has exceeded your {MonthName} budget"
        : $"{CategoryName} has reached {PercentageSpent:F0}% of your {MonthName} budget";

    /// <summary>
    /// Based on the remaining amount rather than the alert type, so an approaching-limit alert with
    /// negative remaining still counts as over budget.
    /// </summary>
    public bool IsOverBudget => RemainingAmount < 0;

    public Action? OnClose { get; set; }

    public BudgetAlertDialogViewModel(INavigationService navigationService, IBudgetAlertService alertService)
    {
        _navigationService = navigationService;
        _alertService = alertService;
    }

    public void LoadAlert(BudgetAlertDto alert)
    {
        // The derived properties read Alert but are not declared as its dependents, so each one
        // needs an explicit notification here; any new derived property must be added to this
        // list.
        Alert = alert;
        OnPropertyChanged(nameof(CategoryName));
        OnPropertyChanged(nameof(MonthName));
        OnPropertyChanged(nameof(BudgetAmount));
        OnPropertyChanged(nameof(SpentAmount));
        OnPropertyChanged(nameof(RemainingAmount));
        OnPropertyChanged(nameof(PercentageSpent));
        OnPropertyChanged(nameof(IsApproachingLimit));
        OnPropertyChanged(nameof(IsExceeded));
        OnPropertyChanged(nameof(AlertTitle));
        OnPropertyChanged(nameof(AlertMessage));
        OnPropertyChanged(nameof(IsOverBudget));
    }

    [RelayCommand]
    private void ViewBudget()
    {
        // Navigates without a parameter and then closes the dialog.
        _navigationService.NavigateTo("AnnualBudget", null);
        Close();
    }

    [RelayCommand]
    private void Dismiss()
    {
        // With no alert loaded, dismissing just closes the dialog.
        if (Alert is not null)
        {
            _alertService.DismissAlert(Alert.Id);
        }
        Close();
    }

    [RelayCommand]
    private void DismissForCategory()
    {
        if (Alert is not null)
        {
            _alertService.DismissAlertsForCategory(Alert.CategoryId);
        }
        Close();
    }

    private void Close()
    {
        OnClose?.Invoke();
    }
}
