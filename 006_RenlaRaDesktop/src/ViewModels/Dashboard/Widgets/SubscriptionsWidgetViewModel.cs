/*
 * Loads the subscriptions dashboard widget by sending three MediatR requests concurrently: the top
 * active detected subscriptions, a summary, and the pending-review list. It copies the results
 * into observable counters and a collection of item view models. Computed flags such as
 * ShowEmptyState and HasPendingReview have no generated setters, so the code raises their change
 * notifications by hand whenever their inputs change. Dismissing sends a command, then updates the
 * local list and count and re-reads only the monthly total. Each item maps its StatusColor string
 * onto three boolean flags for the view.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Subscriptions.Commands.DismissSubscription;
using RenlaRa.Application.Subscriptions.DTOs;
using RenlaRa.Application.Subscriptions.Queries.GetDetectedSubscriptions;
using RenlaRa.Application.Subscriptions.Queries.GetSubscriptionSummary;
using RenlaRa.Desktop.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace RenlaRa.Desktop.ViewModels.Dashboard.Widgets;

/// <summary>
/// ViewModel for the Subscriptions dashboard widget.
/// Shows monthly total, active subscriptions, and pending review count.
/// </summary>
public partial class SubscriptionsWidgetViewModel : ViewModelBase
{
    private readonly IMediator _mediator;
    private readonly INavigationService? _navigationService;
    [ObservableProperty]
    private bool _isExpanded = true;
    [ObservableProperty]
    private string _monthlyTotalFormatted = "$0.00";
    [ObservableProperty]
    private int _activeCount;
    [ObservableProperty]
    private bool _hasSubscriptions;
    [ObservableProperty]
    private int _pendingReviewCount;

    /// <summary>A computed property that indicates whether there are subscriptions pending review.</summary>
    public bool HasPendingReview => PendingReviewCount > 0;

    /// <summary>A computed property that indicates whether the empty state should be shown to the user.</summary>
    public bool ShowEmptyState => !HasSubscriptions && !IsLoading;

    /// <summary>The collection of subscription items displayed in the widget.</summary>
    public ObservableCollection<SubscriptionItemViewModel> Subscriptions { get; } = [];

    /// <summary>
    /// Initializes a new instance of the <see cref="SubscriptionsWidgetViewModel"/> class.
    /// </summary>
    /// <param name="mediator">The mediator for dispatching domain queries and commands.</param>
    /// <param name="navigationService">Optional navigation service for window transitions.</param>
    public SubscriptionsWidgetViewModel(IMediator mediator, INavigationService? navigationService = null)
    {
        _mediator = mediator;
        _navigationService = navigationService;

        // IsLoading is inherited rather than generated here, so no partial change hook exists for
        // it; listening to this object's own PropertyChanged is how ShowEmptyState gets re-raised
        // when loading starts or stops.
        PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(IsLoading))
            {
                OnPropertyChanged(nameof(ShowEmptyState));
            }
        };
    }

    /// <summary>
    /// Generated hook for the other input of ShowEmptyState, so the empty state follows
    /// HasSubscriptions as well as IsLoading.
    /// </summary>
    partial void OnHasSubscriptionsChanged(bool value)
    {
        OnPropertyChanged(nameof(ShowEmptyState));
    }

    [RelayCommand]
    private void ToggleExpanded()
    {
        IsExpanded = !IsExpanded;
    }

    [RelayCommand]
    /// <summary>
    /// Loads data asynchronously.
    /// </summary>
    public async Task LoadDataAsync()
    {
        IsLoading = true;
        ClearError();

        try
        {
            // All three requests are started before anything is awaited, so they run concurrently.
            // This one is capped at five rows with a confidence of at least 0.5.
            var subscriptionsTask = _mediator.Send(
                new GetDetectedSubscriptionsQuery(
                    AccountId: null,
                    Status: "Active",
                    MinConfidence: 0.5m,
                    MaxResults: 5));

            var summaryTask = _mediator.Send(new GetSubscriptionSummaryQuery());
            // Only the Count of this result is used, as the pending-review badge number; the rows
            // themselves are discarded.
            var pendingTask = _mediator.Send(
                new GetDetectedSubscriptionsQuery(
                    AccountId: null,
                    Status: "Pending Review",
                    MinConfidence: 0.5m,
                    MaxResults: null));

            // If any request faults, the exception surfaces here and goes to the catch block
            // before anything is changed. Otherwise all three tasks have completed, so reading
            // Result below does not block.
            await Task.WhenAll(subscriptionsTask, summaryTask, pendingTask);

            var subscriptions = subscriptionsTask.Result;
            var summary = summaryTask.Result;
            var pending = pendingTask.Result;

            // A null summary resets the total and count to the same defaults the fields start
            // with.
            if (summary is not null)
            {
                MonthlyTotalFormatted = summary.MonthlyTotalFormatted;
                ActiveCount = summary.ActiveCount;
            }
            else
            {
                MonthlyTotalFormatted = "$0.00";
                ActiveCount = 0;
            }

            PendingReviewCount = pending?.Count ?? 0;
            // HasPendingReview is computed from PendingReviewCount, so it needs its own
            // notification or bindings to it would keep the old value.
            OnPropertyChanged(nameof(HasPendingReview));

            // Clearing first prevents repeated loads from appending duplicates.
            Subscriptions.Clear();
            if (subscriptions is not null && subscriptions.Count > 0)
            {
                HasSubscriptions = true;
                foreach (var sub in subscriptions)
                {
                    // Overdue takes precedence over variable amount. An overdue, variable
                    // subscription gets "Error" and the label "Overdue". A variable one that is
                    // not overdue gets "Warning" with a date label such as "Mar 5", formatted with
                    // the current culture.
                    Subscriptions.Add(new SubscriptionItemViewModel
                    {
                        Id = sub.Id,
                        PayeeName = sub.PayeeName,
                        AmountFormatted = sub.AmountFormatted,
                        FrequencyLabel = sub.FrequencyLabel,
                        NextExpectedDate = sub.NextExpectedDate,
                        IsOverdue = sub.IsOverdue,
                        IsVariableAmount = sub.IsVariableAmount,
                        StatusColor = sub.IsOverdue ? "Error" : sub.IsVariableAmount ? "Warning" : "Success",
                        NextDueLabel = sub.IsOverdue ? "Overdue" : sub.NextExpectedDate.ToString("MMM d"),
                    });
                }
            }
            else
            {
                HasSubscriptions = false;
            }
        }
        catch (Exception ex)
        {
            // Marking no subscriptions lets the empty state show once IsLoading is reset in the
            // finally block.
            SetError(ex.Message);
            HasSubscriptions = false;
        }
        finally
        {
            // Resetting IsLoading here covers both success and failure, and through the
            // constructor's handler it also refreshes ShowEmptyState.
            IsLoading = false;
        }
    }

    [RelayCommand]
    private async Task DismissAsync(Guid id)
    {
        try
        {
            // The local list changes only after this command completes. If it throws, nothing is
            // removed and only the error is set.
            await _mediator.Send(new DismissSubscriptionCommand(id));

            // Remove from local collection
            var item = Subscriptions.FirstOrDefault(s => s.Id == id);
            if (item is not null)
            {
                Subscriptions.Remove(item);
                // The count is adjusted locally and clamped at zero, because the summary refresh
                // below updates only the monthly total, not ActiveCount.
                ActiveCount = Math.Max(0, ActiveCount - 1);
                HasSubscriptions = Subscriptions.Count > 0;
            }

            // Refresh summary
            var summary = await _mediator.Send(new GetSubscriptionSummaryQuery());
            if (summary is not null)
            {
                MonthlyTotalFormatted = summary.MonthlyTotalFormatted;
            }
        }
        catch (Exception ex)
        {
            SetError(ex.Message);
        }
    }

    [RelayCommand]
    private void ViewAllSubscriptions()
    {
        // Without a navigation service this command does nothing.
        _navigationService?.NavigateTo("Subscriptions");
    }
}

/// <summary>
/// ViewModel for a single subscription item in the dashboard widget.
/// </summary>
public partial class SubscriptionItemViewModel : ObservableObject
{
    [ObservableProperty]
    private Guid _id;
    [ObservableProperty]
    private string _payeeName = string.Empty;
    [ObservableProperty]
    private string _amountFormatted = string.Empty;
    [ObservableProperty]
    private string _frequencyLabel = string.Empty;
    [ObservableProperty]
    private DateOnly _nextExpectedDate;
    [ObservableProperty]
    private bool _isOverdue;
    [ObservableProperty]
    private bool _isVariableAmount;
    /// <summary>
    /// The "Success" default makes IsStatusSuccess true for a freshly created item before any
    /// status is assigned.
    /// </summary>
    [ObservableProperty]
    private string _statusColor = "Success";
    [ObservableProperty]
    private string _nextDueLabel = string.Empty;

    /// <summary>A computed property indicating whether the status color is success.</summary>
    public bool IsStatusSuccess => StatusColor == "Success";
    /// <summary>A computed property indicating whether the status color is warning.</summary>
    public bool IsStatusWarning => StatusColor == "Warning";
    /// <summary>A computed property indicating whether the status color is error.</summary>
    public bool IsStatusError => StatusColor == "Error";

    /// <summary>
    /// The three status flags are computed from StatusColor, so each change to it must re-raise all
    /// three for the view to switch indicators.
    /// </summary>
    partial void OnStatusColorChanged(string value)
    {
        OnPropertyChanged(nameof(IsStatusSuccess));
        OnPropertyChanged(nameof(IsStatusWarning));
        OnPropertyChanged(nameof(IsStatusError));
    }
}
