/*
 * Fetches a 30-day upcoming-bills summary through the mediator and fills a dashboard widget with
 * counts, amounts and at most five item view models. Nothing appears until LoadAsync runs.
 * LoadAsync sets the base class's loading and error state around the query. Each item's mark-paid
 * request is passed through this widget's OnMarkPaidRequested callback, which the host assigns.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Billing.Queries.GetUpcomingBills;
using RenlaRa.Desktop.Services;
using System.Collections.ObjectModel;

namespace RenlaRa.Desktop.ViewModels.Bills;

/// <summary>
/// Dashboard widget showing upcoming bill reminders (FR-BILL-002).
/// Displays compact summary of bills due soon.
/// </summary>
public partial class UpcomingBillsWidgetViewModel : ViewModelBase
{
    private readonly IMediator _mediator;
    private readonly INavigationService? _navigationService;

    [ObservableProperty] private bool _isExpanded = true;
    [ObservableProperty] private int _overdueCount;
    [ObservableProperty] private decimal _overdueAmount;
    [ObservableProperty] private int _dueThisWeekCount;
    [ObservableProperty] private decimal _dueThisWeekAmount;
    [ObservableProperty] private int _dueThisMonthCount;
    [ObservableProperty] private decimal _dueThisMonthAmount;

    public ObservableCollection<BillReminderItemViewModel> UpcomingBills { get; } = [];

    /// <summary>
    /// Both flags are computed, so they raise no change notification on their own; LoadAsync raises
    /// it for them after refreshing.
    /// </summary>
    public bool HasUpcomingBills => UpcomingBills.Count > 0;
    public bool HasOverdueBills => OverdueCount > 0;
    /// <summary>
    /// The host sets this callback; while it is null, mark-paid requests from items are dropped.
    /// </summary>
    public Action<BillReminderItemViewModel>? OnMarkPaidRequested { get; set; }

    public UpcomingBillsWidgetViewModel(
        IMediator mediator,
        INavigationService? navigationService = null)
    {
        _mediator = mediator;
        _navigationService = navigationService;
    }

    [RelayCommand]
    private void ToggleExpanded()
    {
        IsExpanded = !IsExpanded;
    }

    [RelayCommand]
    public async Task LoadAsync()
    {
        IsLoading = true;
        // Clears any earlier error so that a successful reload leaves no stale message.
        ClearError();

        try
        {
            // Load summary of upcoming bills (next 30 days)
            var query = new GetUpcomingBillsQuery(Days: 30);
            var result = await _mediator.Send(query);

            OverdueCount = result.Overdue;
            OverdueAmount = result.OverdueAmount;
            DueThisWeekCount = result.DueThisWeek;
            DueThisWeekAmount = result.AmountDueThisWeek;
            DueThisMonthCount = result.DueThisMonth;
            DueThisMonthAmount = result.AmountDueThisMonth;

            // Populate top 5 bills
            UpcomingBills.Clear();
            // Only the first five bills, in the order the query returns them, are listed; seven
            // bills yield five items, while the counts above come straight from the result.
            foreach (var bill in result.UpcomingBills.Take(5))
            {
                // Items call RequestMarkPaid, which reads the callback when invoked, so a host
                // callback assigned after loading still takes effect.
                var itemVm = new BillReminderItemViewModel(bill)
                {
                    OnMarkPaidRequested = RequestMarkPaid
                };
                UpcomingBills.Add(itemVm);
            }

            OnPropertyChanged(nameof(HasUpcomingBills));
            OnPropertyChanged(nameof(HasOverdueBills));
        }
        catch (Exception ex)
        {
            SetError($"Failed to load upcoming bills: {ex.Message}");
        }
        finally
        {
            // Runs after both success and failure, so the loading flag is reset.
            IsLoading = false;
        }
    }

    private void RequestMarkPaid(BillReminderItemViewModel bill)
    {
        OnMarkPaidRequested?.Invoke(bill);
    }

    [RelayCommand]
    private void ViewAllBills()
    {
        // Does nothing when no navigation service was passed to the constructor.
        _navigationService?.NavigateTo<BillRemindersViewModel>();
    }
}
