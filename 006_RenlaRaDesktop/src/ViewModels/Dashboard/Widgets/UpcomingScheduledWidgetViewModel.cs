using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Scheduling.DTOs;
using RenlaRa.Application.Scheduling.Queries.GetUpcomingScheduledTransactions;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.ViewModels.Scheduled;

namespace RenlaRa.Desktop.ViewModels.Dashboard.Widgets;

/// <summary>
/// Widget displaying upcoming scheduled transactions for the dashboard.
/// </summary>
public partial class UpcomingScheduledWidgetViewModel : ViewModelBase
{
    private readonly IMediator _mediator;
    private readonly INavigationService? _navigationService;

    [ObservableProperty]
    private int _dueToday;

    [ObservableProperty]
    private int _overdue;

    [ObservableProperty]
    private int _dueThisWeek;

    [ObservableProperty]
    private decimal _amountDueThisWeek;

    [ObservableProperty]
    private decimal _incomeExpectedThisWeek;

    [ObservableProperty]
    private bool _isExpanded = true;

    /// <summary>
    /// The list of upcoming scheduled transactions.
    /// </summary>
    public ObservableCollection<ScheduledTransactionItemViewModel> UpcomingSchedules { get; } = new();

    /// <summary>
    /// Whether there are any upcoming schedules.
    /// </summary>
    public bool HasUpcoming => UpcomingSchedules.Count > 0;

    /// <summary>
    /// Whether there are overdue schedules that need attention.
    /// </summary>
    public bool HasOverdue => Overdue > 0;

    /// <summary>
    /// Whether to show the empty state.
    /// </summary>
    public bool ShowEmptyState => !HasUpcoming && !IsLoading;

    /// <summary>
    /// Creates a new UpcomingScheduledWidgetViewModel.
    /// </summary>
    public UpcomingScheduledWidgetViewModel(IMediator mediator, INavigationService? navigationService = null)
    {
        _mediator = mediator;
        _navigationService = navigationService;
    }

    /// <summary>
    /// Toggles the expanded state of the widget.
    /// </summary>
    [RelayCommand]
    private void ToggleExpanded()
    {
        IsExpanded = !IsExpanded;
    }

    /// <summary>
    /// Loads the upcoming scheduled transactions.
    /// </summary>
    [RelayCommand]
    public async Task LoadAsync()
    {
        // IsLoading is set before the query so ShowEmptyState stays false while data is being
        // fetched.
        IsLoading = true;
        ClearError();

        try
        {
            // Get upcoming summary with next 14 days
            var summary = await _mediator.Send(new GetUpcomingScheduledTransactionsQuery(14));

            DueToday = summary.DueToday;
            Overdue = summary.Overdue;
            DueThisWeek = summary.DueThisWeek;
            AmountDueThisWeek = summary.AmountDueThisWeek;
            IncomeExpectedThisWeek = summary.IncomeExpectedThisWeek;

            // Populate the list with upcoming transactions (up to 5)
            UpcomingSchedules.Clear();
            // Only the first five are shown even though the query covers 14 days; the counts above
            // come from the summary and can exceed the listed items.
            foreach (var schedule in summary.UpcomingTransactions.Take(5))
            {
                // Each item calls back into this widget, so skipping or posting from a row
                // refreshes the whole card.
                var itemVm = new ScheduledTransactionItemViewModel(schedule)
                {
                    OnSkipRequested = async item => await SkipScheduleAsync(item),
                    OnPostNowRequested = async item => await PostNowAsync(item)
                };
                UpcomingSchedules.Add(itemVm);
            }

            // Notify computed properties
            OnPropertyChanged(nameof(HasUpcoming));
            OnPropertyChanged(nameof(HasOverdue));
            // ShowEmptyState also reads IsLoading, which is still true at this point; the finally
            // block re-raises it after IsLoading is set to false.
            OnPropertyChanged(nameof(ShowEmptyState));
        }
        catch (Exception ex)
        {
            // On failure the counts and list keep whatever the last successful load set.
            SetError($"Failed to load upcoming schedules: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
            OnPropertyChanged(nameof(ShowEmptyState));
        }
    }

    private async Task SkipScheduleAsync(ScheduledTransactionItemViewModel item)
    {
        try
        {
            await _mediator.Send(new RenlaRa.Application.Scheduling.Commands.SkipScheduledTransaction.SkipScheduledTransactionCommand(item.Id));
            // Reloads so the counts and the list reflect the skipped occurrence; LoadAsync catches
            // its own errors, so a reload failure shows its own message, not the skip message.
            await LoadAsync();
        }
        catch (Exception ex)
        {
            SetError($"Failed to skip schedule: {ex.Message}");
        }
    }

    private async Task PostNowAsync(ScheduledTransactionItemViewModel item)
    {
        try
        {
            // Posts this schedule alone, through its next due date, even when that date is still ahead.
            await _mediator.Send(new RenlaRa.Application.Scheduling.Commands.GenerateScheduledTransactions.GenerateScheduledTransactionsCommand(item.NextDueDate, item.Id));
            await LoadAsync();
        }
        catch (Exception ex)
        {
            SetError($"Failed to post schedule: {ex.Message}");
        }
    }

    /// <summary>
    /// Generates all overdue and due-today transactions.
    /// </summary>
    [RelayCommand]
    private async Task GenerateAllDueAsync()
    {
        try
        {
            var result = await _mediator.Send(new RenlaRa.Application.Scheduling.Commands.GenerateScheduledTransactions.GenerateScheduledTransactionsCommand());
            // Reloads only when something was posted; with zero generated the shown counts are
            // left as they are.
            if (result.TransactionsGenerated > 0)
            {
                await LoadAsync();
            }
        }
        catch (Exception ex)
        {
            SetError($"Failed to generate transactions: {ex.Message}");
        }
    }

    /// <summary>
    /// Navigates to the scheduled transactions screen.
    /// </summary>
    [RelayCommand]
    private void ViewAllSchedules()
    {
        // The navigation service is optional; without one this command does nothing.
        _navigationService?.NavigateTo<ScheduledTransactionsViewModel>();
    }
}
