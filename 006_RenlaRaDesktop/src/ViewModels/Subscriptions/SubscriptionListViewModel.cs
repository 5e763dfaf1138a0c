/*
 * Backs the subscription list screen: it sends the current status, frequency, business and date
 * filters to the application layer through the mediator and caches the returned rows in a private
 * list. The visible flat list, the optional grouped view, the pending-review count, bulk confirm
 * and the detail dialog are all driven from that cached list. Most actions send a command and then
 * reload everything, but dismiss removes the row locally and refreshes only the summary figures.
 * Group-by changes re-group the cached rows without querying again, while every filter change
 * triggers a full reload.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Subscriptions.Commands.BulkConfirmSubscriptions;
using RenlaRa.Application.Subscriptions.Commands.ConfirmSubscription;
using RenlaRa.Application.Subscriptions.Commands.DeactivateSubscription;
using RenlaRa.Application.Subscriptions.Commands.DetectSubscriptions;
using RenlaRa.Application.Subscriptions.Commands.DismissSubscription;
using RenlaRa.Application.Subscriptions.Commands.ReactivateSubscription;
using RenlaRa.Application.Subscriptions.DTOs;
using RenlaRa.Application.Subscriptions.Queries.GetDetectedSubscriptions;
using RenlaRa.Application.Subscriptions.Queries.GetSubscriptionSummary;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.ViewModels.Common;

namespace RenlaRa.Desktop.ViewModels.Subscriptions;

public partial class SubscriptionListViewModel : ViewModelBase, INavigationAware
{
    private readonly IMediator _mediator;
    private readonly IDesktopSettingsService? _settingsService;
    /// <summary>
    /// Cached result of the last successful load, already filtered by the query. It is replaced
    /// wholesale on each load and only trimmed in place by a dismiss.
    /// </summary>
    private List<DetectedSubscriptionDto> _allSubscriptions = new();

    // Summary properties
    [ObservableProperty]
    private int _activeCount;

    [ObservableProperty]
    private int _pausedCount;

    [ObservableProperty]
    private int _cancelledCount;

    /// <summary>
    /// Placeholder text, also restored by LoadAsync when the summary query returns null.
    /// </summary>
    [ObservableProperty]
    private string _monthlyTotalFormatted = "$0.00";

    [ObservableProperty]
    private string _annualTotalFormatted = "$0.00";

    // View mode
    [ObservableProperty]
    private bool _isCardView = true;

    // Filter properties
    [ObservableProperty]
    private string _selectedStatus = "All";

    /// <summary>
    /// "All" is sent as a null status filter; every other entry is passed through as text, and
    /// "Pending Review" must match the StatusLabel text used in the pending count and bulk confirm.
    /// </summary>
    public ObservableCollection<string> StatusOptions { get; } = new()
    {
        "All",
        "Active",
        "Paused",
        "Cancelled",
        "Pending Review",
        "Inactive"
    };

    [ObservableProperty]
    private string _selectedFrequency = "All";

    public ObservableCollection<string> FrequencyOptions { get; } = new()
    {
        "All",
        "Weekly",
        "BiWeekly",
        "Monthly",
        "Quarterly",
        "Annually"
    };

    [ObservableProperty]
    private string _selectedBusinessFilter = "All";

    /// <summary>
    /// LoadAsync turns this into a nullable flag: "Business" is true, "Personal" is false, and
    /// anything else means no filter.
    /// </summary>
    public ObservableCollection<string> BusinessOptions { get; } = new()
    {
        "All",
        "Business",
        "Personal"
    };

    /// <summary>
    /// The list can contain separator items, which the selection handler ignores.
    /// </summary>
    public ObservableCollection<DateRangePresetItem> DateRangePresets { get; } =
        new(DateRangePresetExtensions.BuildGroupedPresets());

    [ObservableProperty]
    private DateRangePresetItem? _selectedDateRangePreset;

    /// <summary>
    /// AllTime sends no date bounds. The value is only changed by the preset selection handler, and
    /// setting it does not reload by itself.
    /// </summary>
    [ObservableProperty]
    private DateRangePreset _selectedDateRange = DateRangePreset.AllTime;

    /// <summary>
    /// Computed, so nothing raises its change automatically; the preset handler raises it after
    /// changing SelectedDateRange.
    /// </summary>
    public bool IsCustomDateRange => SelectedDateRange == DateRangePreset.Custom;

    [ObservableProperty]
    private DateTime? _customStartDate;

    [ObservableProperty]
    private DateTime? _customEndDate;

    // Group By
    [ObservableProperty]
    private string _selectedGroupBy = "None";

    /// <summary>
    /// Choosing a grouping only rebuilds Groups from cached rows; it never re-queries.
    /// </summary>
    public ObservableCollection<string> GroupByOptions { get; } = new()
    {
        "None",
        "Status",
        "Frequency",
        "Account",
        "Category"
    };

    // Grouped data
    public ObservableCollection<SubscriptionGroup> Groups { get; } = new();

    // Data
    [ObservableProperty]
    private int _pendingReviewCount;

    /// <summary>
    /// Computed from PendingReviewCount and raised by hand in LoadAsync.
    /// </summary>
    public bool HasPendingReview => PendingReviewCount > 0;

    public ObservableCollection<SubscriptionRowViewModel> Subscriptions { get; } = new();

    public bool HasSubscriptions => Subscriptions.Count > 0;

    /// <summary>
    /// Depends on IsLoading from the base class, so the constructor re-raises it whenever IsLoading
    /// changes.
    /// </summary>
    public bool ShowEmptyState => !HasSubscriptions && !IsLoading;

    [ObservableProperty]
    private bool _isDetecting;

    [ObservableProperty]
    private bool _isDetailDialogOpen;

    [ObservableProperty]
    private SubscriptionDetailViewModel? _detailViewModel;

    public SubscriptionListViewModel(IMediator mediator, IDesktopSettingsService? settingsService = null)
    {
        _mediator = mediator;
        _settingsService = settingsService;
        if (settingsService != null)
        {
            // Sets the backing field directly, so no change notification is raised; without a
            // settings service the card view stays the default.
            _isCardView = settingsService.SubscriptionDefaultCardView;
        }

        // ShowEmptyState has no generated notification of its own; without this handler the empty
        // state would keep showing or stay hidden while loading starts and stops.
        PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(IsLoading))
            {
                OnPropertyChanged(nameof(ShowEmptyState));
            }
        };
    }

    public void OnNavigatedTo(object? parameter)
    {
        // Fire-and-forget, which is acceptable here because LoadAsync catches its own exceptions
        // and reports them through SetError.
        _ = LoadAsync();
    }

    public void OnNavigatedFrom()
    {
    }

    [RelayCommand]
    private async Task LoadAsync()
    {
        IsLoading = true;
        ClearError();

        try
        {
            var statusFilter = SelectedStatus == "All" ? null : SelectedStatus;
            var frequencyFilter = SelectedFrequency == "All" ? null : SelectedFrequency;
            bool? businessFilter = SelectedBusinessFilter switch
            {
                "Business" => true,
                "Personal" => false,
                _ => null
            };

            DateOnly? startDate = null;
            DateOnly? endDate = null;

            // With Custom and only a start date, for example, endDate stays null and the range is
            // open-ended; with neither date set the query is unbounded, just like AllTime.
            if (SelectedDateRange == DateRangePreset.Custom)
            {
                if (CustomStartDate.HasValue)
                {
                    startDate = DateOnly.FromDateTime(CustomStartDate.Value);
                }

                if (CustomEndDate.HasValue)
                {
                    endDate = DateOnly.FromDateTime(CustomEndDate.Value);
                }
            }
            else if (SelectedDateRange != DateRangePreset.AllTime)
            {
                // DateOnly.FromDateTime drops the time of day from the preset's bounds.
                var (startDateTime, endDateTime) = SelectedDateRange.GetDateRange();
                startDate = DateOnly.FromDateTime(startDateTime);
                endDate = DateOnly.FromDateTime(endDateTime);
            }

            var query = new GetDetectedSubscriptionsQuery(Status: statusFilter, Frequency: frequencyFilter, IsBusiness: businessFilter, StartDate: startDate, EndDate: endDate);

            // Both requests are started before either is awaited, so they run in parallel.
            var subscriptionsTask = _mediator.Send(query);
            var summaryTask = _mediator.Send(new GetSubscriptionSummaryQuery());

            await Task.WhenAll(subscriptionsTask, summaryTask);

            // Reading Result is non-blocking here because WhenAll has already completed both
            // tasks.
            var subscriptions = subscriptionsTask.Result;
            var summary = summaryTask.Result;

            // A null result is treated as an empty list, so the rest of the method never sees
            // null.
            _allSubscriptions = subscriptions?.ToList() ?? new List<DetectedSubscriptionDto>();

            if (summary != null)
            {
                ActiveCount = summary.ActiveCount;
                PausedCount = summary.PausedCount;
                CancelledCount = summary.CancelledCount;
                MonthlyTotalFormatted = summary.MonthlyTotalFormatted;
                AnnualTotalFormatted = summary.AnnualProjectedTotalFormatted;
            }
            else
            {
                ActiveCount = 0;
                PausedCount = 0;
                CancelledCount = 0;
                MonthlyTotalFormatted = "$0.00";
                AnnualTotalFormatted = "$0.00";
            }

            // Compute pending review count
            PendingReviewCount = _allSubscriptions.Count(s => s.StatusLabel == "Pending Review");
            // Counted from the filtered cache, so a status filter of "Active" gives zero pending
            // even when pending items exist.
            OnPropertyChanged(nameof(HasPendingReview));

            UpdateSubscriptionList();
        }
        catch (Exception ex)
        {
            SetError($"Failed to load subscriptions: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private async Task DetectNowAsync()
    {
        IsDetecting = true;
        ClearError();

        try
        {
            // Parses a comma-separated setting, e.g. " Rent, ,Utilities" gives ["Rent",
            // "Utilities"]. The list is null when there is no settings service or the setting is
            // null.
            var excludedCategories = _settingsService?.SubscriptionExcludedCategories
                ?.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .ToList();

            _ = await _mediator.Send(new DetectSubscriptionsCommand(excludedCategories));
            // LoadAsync reports its own errors, so the catch below only sees detection failures.
            await LoadAsync();
        }
        catch (Exception ex)
        {
            SetError($"Subscription detection failed: {ex.Message}");
        }
        finally
        {
            IsDetecting = false;
        }
    }

    [RelayCommand]
    private async Task DismissAsync(Guid id)
    {
        try
        {
            await _mediator.Send(new DismissSubscriptionCommand(id));
            // Updates locally instead of reloading, so the rest of the list keeps its state.
            RemoveFromListAndRefresh(id);
        }
        catch (Exception ex)
        {
            SetError($"Failed to dismiss subscription: {ex.Message}");
        }
    }

    [RelayCommand]
    private async Task ConfirmAsync(Guid id)
    {
        try
        {
            await _mediator.Send(new ConfirmSubscriptionCommand(id));
            // Confirm, deactivate and reactivate all reload the whole list and summary, because a
            // status change can move the row in or out of the active filter.
            await LoadAsync();
        }
        catch (Exception ex)
        {
            SetError($"Failed to confirm subscription: {ex.Message}");
        }
    }

    [RelayCommand]
    private async Task DeactivateAsync(Guid id)
    {
        try
        {
            await _mediator.Send(new DeactivateSubscriptionCommand(id));
            await LoadAsync();
        }
        catch (Exception ex)
        {
            SetError($"Failed to deactivate subscription: {ex.Message}");
        }
    }

    [RelayCommand]
    private async Task ReactivateAsync(Guid id)
    {
        try
        {
            await _mediator.Send(new ReactivateSubscriptionCommand(id));
            await LoadAsync();
        }
        catch (Exception ex)
        {
            SetError($"Failed to reactivate subscription: {ex.Message}");
        }
    }

    [RelayCommand]
    private async Task BulkConfirmAllAsync()
    {
        try
        {
            // Only rows in the currently loaded, filtered list are confirmed; nothing is sent when
            // none are pending.
            var pendingIds = _allSubscriptions
                .Where(s => s.StatusLabel == "Pending Review")
                .Select(s => s.Id)
                .ToList();

            if (pendingIds.Count > 0)
            {
                await _mediator.Send(new BulkConfirmSubscriptionsCommand(pendingIds));
                await LoadAsync();
            }
        }
        catch (Exception ex)
        {
            SetError($"Failed to confirm subscriptions: {ex.Message}");
        }
    }

    [RelayCommand]
    private void OpenDetail(Guid id)
    {
        var dto = _allSubscriptions.FirstOrDefault(s => s.Id == id);
        // An id that is no longer cached, for example after a reload, opens no dialog.
        if (dto == null) return;

        DetailViewModel = new SubscriptionDetailViewModel(dto)
        {
            OnClose = CloseDetailDialog,
            OnConfirm = ConfirmAsync,
            OnDismiss = async subId =>
            {
                await DismissAsync(subId);
                CloseDetailDialog();
            },
            OnDeactivate = async subId =>
            {
                await DeactivateAsync(subId);
                CloseDetailDialog();
            },
            OnReactivate = async subId =>
            {
                await ReactivateAsync(subId);
                CloseDetailDialog();
            }
        };
        IsDetailDialogOpen = true;
    }

    private void CloseDetailDialog()
    {
        IsDetailDialogOpen = false;
        // Dropping the detail view model releases its callbacks into this instance.
        DetailViewModel = null;
    }

    [RelayCommand]
    private void ToggleView()
    {
        IsCardView = !IsCardView;
    }

    /// <summary>
    /// Each filter change starts a reload without awaiting it; errors surface through LoadAsync.
    /// </summary>
    partial void OnSelectedStatusChanged(string value) => _ = FilterChangedAsync();
    partial void OnSelectedFrequencyChanged(string value) => _ = FilterChangedAsync();
    partial void OnSelectedBusinessFilterChanged(string value) => _ = FilterChangedAsync();

    partial void OnSelectedDateRangePresetChanged(DateRangePresetItem? value)
    {
        // Selecting a separator changes nothing, so the previous range stays in force.
        if (value is not null && !value.IsSeparator)
        {
            SelectedDateRange = value.Preset;
            OnPropertyChanged(nameof(IsCustomDateRange));
            _ = FilterChangedAsync();
        }
    }

    /// <summary>
    /// These reload even when the preset is not Custom, but the dates are then ignored by the
    /// query.
    /// </summary>
    partial void OnCustomStartDateChanged(DateTime? value) => _ = FilterChangedAsync();
    partial void OnCustomEndDateChanged(DateTime? value) => _ = FilterChangedAsync();

    [RelayCommand]
    private async Task FilterChangedAsync()
    {
        await LoadAsync();
    }

    /// <summary>
    /// Regrouping reuses cached data, so it needs no query.
    /// </summary>
    partial void OnSelectedGroupByChanged(string value) => UpdateSubscriptionList();

    /// <summary>
    /// Rebuilds both collections from the cache. Groups stays empty when the grouping is "None",
    /// and the grouped items are the same row instances as in the flat list.
    /// </summary>
    private void UpdateSubscriptionList()
    {
        Subscriptions.Clear();
        Groups.Clear();

        var items = _allSubscriptions.Select(MapToRow).ToList();
        foreach (var item in items)
        {
            Subscriptions.Add(item);
        }

        // Group items if requested
        if (SelectedGroupBy != "None")
        {
            // Rows without a category fall under "Uncategorized"; an unknown grouping puts
            // everything in one "All" group.
            IEnumerable<IGrouping<string, SubscriptionRowViewModel>> grouped = SelectedGroupBy switch
            {
                "Status" => items.GroupBy(r => r.StatusLabel),
                "Frequency" => items.GroupBy(r => r.FrequencyLabel),
                "Account" => items.GroupBy(r => r.AccountName),
                "Category" => items.GroupBy(r => r.CategoryName ?? "Uncategorized"),
                _ => items.GroupBy(_ => "All")
            };

            // Groups are sorted by key with the default string comparer. For example, Frequency
            // grouping with Monthly rows of 10 and 5.50 gives one "Monthly" group with Count 2 and
            // a subtotal of 15.50, formatted as currency.
            foreach (var grpKey in grouped.OrderBy(g => g.Key))
            {
                var grpItems = grpKey.ToList();
                var group = new SubscriptionGroup
                {
                    GroupName = grpKey.Key,
                    Count = grpItems.Count,
                    MonthlySubtotalFormatted = FormatMoney(grpItems.Sum(i => i.MonthlyEquivalent))
                };
                foreach (var item in grpItems)
                {
                    group.Items.Add(item);
                }
                Groups.Add(group);
            }
        }

        // HasSubscriptions and ShowEmptyState are computed, so the view only re-reads them when
        // told.
        OnPropertyChanged(nameof(HasSubscriptions));
        OnPropertyChanged(nameof(ShowEmptyState));
    }

    private void RemoveFromListAndRefresh(Guid id)
    {
        // The flat Subscriptions list and _allSubscriptions are updated in place; Groups is
        // rebuilt when a grouping is selected.
        var existing = Subscriptions.FirstOrDefault(s => s.Id == id);
        if (existing != null)
        {
            Subscriptions.Remove(existing);
            _allSubscriptions.RemoveAll(s => s.Id == id);
            if (SelectedGroupBy != "None")
            {
                // The rebuild also regenerates the flat list from the already-trimmed cache, so
                // the removal above is not undone.
                UpdateSubscriptionList();
            }
            OnPropertyChanged(nameof(HasSubscriptions));
            OnPropertyChanged(nameof(ShowEmptyState));
        }

        // Runs even when the row was not shown, since the server-side state has still changed.
        _ = RefreshSummaryAsync();
    }

    private async Task RefreshSummaryAsync()
    {
        try
        {
            // Uses the same unfiltered summary query as LoadAsync. A null result leaves the
            // current figures as they are, whereas LoadAsync resets them to zero.
            var summary = await _mediator.Send(new GetSubscriptionSummaryQuery());
            if (summary != null)
            {
                ActiveCount = summary.ActiveCount;
                PausedCount = summary.PausedCount;
                CancelledCount = summary.CancelledCount;
                MonthlyTotalFormatted = summary.MonthlyTotalFormatted;
                AnnualTotalFormatted = summary.AnnualProjectedTotalFormatted;
            }
        }
        catch
        {
            // Silently fail on summary refresh
        }
    }

    /// <summary>
    /// Turns a DTO into a display row. StatusColor holds a resource key name: Active rows use the
    /// error brush when overdue and the success brush otherwise, and unknown statuses fall back to
    /// the secondary text brush.
    /// </summary>
    private static SubscriptionRowViewModel MapToRow(DetectedSubscriptionDto dto)
    {
        var statusColor = dto.StatusLabel switch
        {
            "Active" => dto.IsOverdue ? "SemanticErrorBrush" : "SemanticSuccessBrush",
            "Paused" => "SemanticWarningBrush",
            "Pending Review" => "AccentBrush",
            "Inactive" => "TextSecondaryBrush",
            "Cancelled" => "TextSecondaryBrush",
            _ => "TextSecondaryBrush"
        };

        // Formats in the current culture, e.g. "Mar 5"; overdue rows show "Overdue" instead of a
        // date.
        var nextDueText = dto.IsOverdue ? "Overdue" : dto.NextExpectedDate.ToString("MMM d");

        return new SubscriptionRowViewModel
        {
            Id = dto.Id,
            PayeeName = dto.PayeeName,
            AccountName = dto.AccountName,
            AmountFormatted = dto.IsVariableAmount ? $"~{dto.AmountFormatted}" : dto.AmountFormatted,
            IsVariableAmount = dto.IsVariableAmount,
            FrequencyLabel = dto.FrequencyLabel,
            NextDueFormatted = nextDueText,
            StatusLabel = dto.StatusLabel,
            StatusColor = statusColor,
            IsBusiness = dto.IsBusiness,
            CategoryName = dto.CategoryName,
            OccurrenceCount = dto.OccurrenceCount,
            ConfidenceScore = dto.ConfidenceScore,
            MonthlyEquivalent = dto.MonthlyEquivalent,
            MonthlyEquivalentFormatted = dto.MonthlyEquivalentFormatted,
            IsOverdue = dto.IsOverdue,
            DaysUntilNext = dto.DaysUntilNext,
            RawPayeeName = dto.RawPayeeName,
            IsPayeeUserEdited = dto.IsPayeeUserEdited,
            ConfidenceLevel = dto.ConfidenceLevel ?? "Medium",
            IsPendingReview = dto.StatusLabel == "Pending Review"
        };
    }

    /// <summary>
    /// "C2" uses the current culture's currency symbol and two decimals, whereas the summary totals
    /// arrive already formatted from the query.
    /// </summary>
    private static string FormatMoney(decimal amount) =>
        amount.ToString("C2");
}
