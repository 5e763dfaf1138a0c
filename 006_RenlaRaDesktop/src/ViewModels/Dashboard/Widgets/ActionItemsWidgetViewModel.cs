/*
 * Collects counts of items that need the user's attention (finished installment billings,
 * uncategorized transactions, bills due soon or overdue, budget alerts and due reconciliations)
 * and exposes them as observable properties with derived Has flags for a dashboard widget.
 * LoadDataAsync fills the counts from MediatR queries and the budget alert service. The service
 * can also push changes through AlertsChanged, which refreshes only the alert values. HasAnyItems
 * is stored rather than computed, so UpdateHasAnyItems must run after any count changes. The relay
 * commands move to the matching screen or dismiss the top alert.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Budgets.DTOs;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.RecurringInvoices.Queries.GetFinishedInstallmentRuns;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.ViewModels.Reconciliation;
using RenlaRa.Desktop.ViewModels.Transactions;

namespace RenlaRa.Desktop.ViewModels.Dashboard.Widgets;

/// <summary>
/// Needs: uncategorized transactions, upcoming bills, budget alerts, and pending reconciliations.
/// </summary>
public partial class ActionItemsWidgetViewModel : ViewModelBase
{
    /// <summary>
    /// These are null in the designer instance, so every use is guarded by a null check or a
    /// null-conditional call.
    /// </summary>
    private readonly IMediator _mediator;
    private readonly INavigationService _navigationService;
    private readonly IBudgetAlertService _budgetAlertService;

    /// <summary>
    /// NotifyPropertyChangedFor raises a change for the matching Has flag, so bindings to that flag
    /// update together with the count.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasUncategorized))]
    private int _uncategorizedCount;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasUpcomingBills))]
    private int _upcomingBillsCount;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasBudgetAlerts))]
    private int _budgetAlertsCount;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasReconciliationsDue))]
    private int _reconciliationsDueCount;

    [ObservableProperty]
    private BudgetAlertDto? _topBudgetAlert;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasFinishedInstallments))]
    private int _finishedInstallmentsCount;
    /// <summary>
    /// Plain field set by LoadDataAsync and read only by ReviewFinishedInstallments; it stays null
    /// when no finished runs exist, which makes that command do nothing.
    /// </summary>
    private Guid? _firstFinishedInstallmentScheduleId;

    /// <summary>
    /// Not derived automatically; UpdateHasAnyItems recomputes it from the five counts.
    /// </summary>
    [ObservableProperty]
    private bool _hasAnyItems;

    public bool HasUncategorized => UncategorizedCount > 0;
    public bool HasUpcomingBills => UpcomingBillsCount > 0;
    public bool HasBudgetAlerts => BudgetAlertsCount > 0;
    public bool HasReconciliationsDue => ReconciliationsDueCount > 0;
    public bool HasFinishedInstallments => FinishedInstallmentsCount > 0;

    [ObservableProperty]
    private bool _isExpanded = true;

    [ObservableProperty]
    private string _finishedInstallmentsText = string.Empty;

    public ActionItemsWidgetViewModel(
        IMediator mediator,
        INavigationService navigationService,
        IBudgetAlertService budgetAlertService)
    {
        _mediator = mediator;
        _navigationService = navigationService;
        _budgetAlertService = budgetAlertService;

        if (_budgetAlertService is not null)
        {
            _budgetAlertService.AlertsChanged += OnBudgetAlertsChanged;
        }
    }

    // Parameterless constructor for designer/XAML preview support
    public ActionItemsWidgetViewModel()
    {
        // null! only silences nullable warnings; the guards elsewhere keep the designer instance
        // from loading or navigating.
        _mediator = null!;
        _navigationService = null!;
        _budgetAlertService = null!;
    }

    /// <summary>
    /// Can run outside LoadDataAsync, so it recomputes HasAnyItems itself.
    /// </summary>
    private void OnBudgetAlertsChanged(object? sender, BudgetAlertChangedEventArgs e)
    {
        BudgetAlertsCount = _budgetAlertService?.AlertCount ?? 0;
        TopBudgetAlert = _budgetAlertService?.ActiveAlerts.FirstOrDefault();
        UpdateHasAnyItems();
    }

    private void UpdateHasAnyItems()
    {
        HasAnyItems = UncategorizedCount > 0 ||
                      UpcomingBillsCount > 0 ||
                      BudgetAlertsCount > 0 ||
                      ReconciliationsDueCount > 0 ||
                      FinishedInstallmentsCount > 0;
    }

    [RelayCommand]
    private void ToggleExpanded()
    {
        IsExpanded = !IsExpanded;
    }

    [RelayCommand]
    public async Task LoadDataAsync()
    {
        // The designer instance returns here without loading anything.
        if (_mediator is null) return;

        IsLoading = true;
        ClearError();

        try
        {
            var finishedInstallments = await _mediator.Send(new GetFinishedInstallmentRunsQuery());
            // A failure in this block zeroes only this count and does not stop the remaining
            // loads.
            FinishedInstallmentsCount = finishedInstallments.Count;
            _firstFinishedInstallmentScheduleId = finishedInstallments.FirstOrDefault()?.RecurringInvoiceId;
            // With one run the text reads "<Description> finished billing. Renew?"; with three it
            // reads "3 installment billings finished. Renew?".
            FinishedInstallmentsText = finishedInstallments.Count == 1
                ? finishedInstallments[0].Description + " finished billing. Renew?"
                : $"{finishedInstallments.Count} installment billings finished. Renew?";
        }
        catch
        {
            FinishedInstallmentsCount = 0;
        }

        // Recomputed here so the installment item still shows if the steps below fail.
        UpdateHasAnyItems();

        try
        {
            // 1. Load uncategorized count
            var uncategorizedResult = await _mediator.Send(new Application.Transactions.Queries.GetUncategorizedTransactions.GetUncategorizedTransactionsQuery(null, 1, 1));
            // Only TotalCount is read. An exception here is not caught locally, so it skips the
            // remaining steps and goes to SetError.
            UncategorizedCount = uncategorizedResult.TotalCount;

            // 2. Load upcoming bills count (due within 7 days + overdue)
            try
            {
                var billsResult = await _mediator.Send(new Application.Billing.Queries.GetUpcomingBills.GetUpcomingBillsQuery(7));
                // For example, 2 bills due this week plus 1 overdue gives a count of 3.
                UpcomingBillsCount = billsResult.DueThisWeek + billsResult.Overdue;
            }
            catch
            {
                UpcomingBillsCount = 0;
            }

            // 3. Load budget alerts
            try
            {
                if (_budgetAlertService is not null)
                {
                    // Runs the check first so AlertCount and ActiveAlerts are current; with no
                    // service, the previous values are kept.
                    await _budgetAlertService.CheckForAlertsAsync();
                    BudgetAlertsCount = _budgetAlertService.AlertCount;
                    TopBudgetAlert = _budgetAlertService.ActiveAlerts.FirstOrDefault();
                }
            }
            catch
            {
                BudgetAlertsCount = 0;
            }

            // 4. Load pending reconciliations
            try
            {
                var reconciliations = await _mediator.Send(new Application.Reconciliation.Queries.GetReconciliationSchedule.GetReconciliationScheduleQuery());
                // Only schedules flagged IsDue are counted.
                ReconciliationsDueCount = reconciliations.Count(r => r.IsDue);
            }
            catch
            {
                ReconciliationsDueCount = 0;
            }

            UpdateHasAnyItems();
        }
        catch (System.Exception ex)
        {
            // Counts already set by earlier steps are kept when this error is shown.
            SetError(ex.Message);
        }
        finally
        {
            // Runs on every path, so the loading flag is cleared even after an error.
            IsLoading = false;
        }
    }

    [RelayCommand]
    private void ReviewFinishedInstallments()
    {
        // Opens only the first finished schedule, even when several exist.
        if (_firstFinishedInstallmentScheduleId is { } scheduleId)
        {
            _navigationService?.NavigateTo("RecurringInvoiceEditor", scheduleId);
        }
    }

    [RelayCommand]
    private void ReviewUncategorized()
    {
        // Opens the transaction list with "uncategorized" as its navigation parameter.
        _navigationService?.NavigateTo<TransactionListViewModel>("uncategorized");
    }

    [RelayCommand]
    private void ViewUpcomingBills()
    {
        _navigationService?.NavigateTo("Bills", null);
    }

    [RelayCommand]
    private void ViewBudgetAlerts()
    {
        _navigationService?.NavigateTo("AnnualBudget", null);
    }

    [RelayCommand]
    private void DismissBudgetAlert()
    {
        // TopBudgetAlert is not cleared here; it changes only when OnBudgetAlertsChanged runs or
        // LoadDataAsync reloads.
        if (TopBudgetAlert is not null && _budgetAlertService is not null)
        {
            _budgetAlertService.DismissAlert(TopBudgetAlert.Id);
        }
    }

    [RelayCommand]
    private void GoToReconciliation()
    {
        _navigationService?.NavigateTo<ReconciliationCenterViewModel>(null);
    }
}
