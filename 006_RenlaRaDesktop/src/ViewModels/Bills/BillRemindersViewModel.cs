/*
 * Drives the bill reminders screen. It loads every reminder, active and paused, through the
 * mediator into an in-memory list, then derives the overdue, week and month totals and the
 * filtered, searched and sorted rows the view binds to. Each row view model gets callbacks into
 * this class, so row actions and the selected-bill toolbar commands run the same methods. The
 * edit, delete and history flows share the dialog flags and BillBeingModified, and a successful
 * mutation usually invalidates all caches and reloads. A cache-invalidation event only marks the
 * data stale; the reload happens on navigation or on restore from cache.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Billing.DTOs;
using RenlaRa.Application.Billing.Queries.GetBillReminders;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.Views.Bills;

namespace RenlaRa.Desktop.ViewModels.Bills;

public partial class BillRemindersViewModel : ViewModelBase, INavigationAware, ICacheableViewModel
{
    private readonly IMediator _mediator;
    /// <summary>
    /// Optional; when null, this view neither hears about invalidations nor announces its own
    /// changes.
    /// </summary>
    private readonly ICacheInvalidationService? _cacheInvalidationService;
    private readonly INavigationService? _navigationService;
    /// <summary>
    /// Set when all caches are invalidated elsewhere, and read by OnNavigatedTo and
    /// OnRestoredFromCache.
    /// </summary>
    private bool _needsReload;

    /// <summary>
    /// Result of the last load, inactive reminders included; summary and filtering both read it, so
    /// changing filter, sort or search never queries again.
    /// </summary>
    private List<BillReminderDto> _allBills = [];

    /// <summary>
    /// Rebuilt from scratch by ApplyFilterAndSort, so row view models are new objects after every
    /// reload or filter change.
    /// </summary>
    public ObservableCollection<BillReminderItemViewModel> Bills { get; } = [];

    [ObservableProperty]
    private BillReminderItemViewModel? _selectedBill;

    [ObservableProperty]
    private BillReminderFilter _filter = BillReminderFilter.Active;

    [ObservableProperty]
    private BillReminderSort _sort = BillReminderSort.DueDate;

    [ObservableProperty]
    private string _searchText = string.Empty;

    [ObservableProperty]
    private bool _isDialogOpen;

    [ObservableProperty]
    private bool _isDeleteDialogOpen;

    [ObservableProperty]
    private bool _isHistoryDialogOpen;

    /// <summary>
    /// Shared by edit, delete and history; the delete-payment confirmation takes its bill id from
    /// here, so it must stay set while the history dialog is open.
    /// </summary>
    [ObservableProperty]
    private BillReminderItemViewModel? _billBeingModified;

    [ObservableProperty]
    private BillReminderDialogViewModel? _dialogViewModel;

    [ObservableProperty]
    private BillHistoryViewModel? _historyDialogViewModel;

    [ObservableProperty]
    private bool _isDetailPanelVisible;

    // Summary
    [ObservableProperty]
    private int _overdueCount;

    [ObservableProperty]
    private decimal _overdueAmount;

    [ObservableProperty]
    private int _dueThisWeekCount;

    [ObservableProperty]
    private decimal _dueThisWeekAmount;

    [ObservableProperty]
    private int _dueThisMonthCount;

    [ObservableProperty]
    private decimal _dueThisMonthAmount;

    // History dialog - delete payment confirmation
    [ObservableProperty]
    private bool _isDeletePaymentDialogOpen;

    [ObservableProperty]
    private Guid? _paymentBeingDeletedId;

    [ObservableProperty]
    private string _paymentBeingDeletedSummary = string.Empty;

    public bool HasBills => Bills.Count > 0;
    /// <summary>
    /// Depends on IsLoading, so it is raised by hand after each load.
    /// </summary>
    public bool ShowEmptyState => !HasBills && !IsLoading;

    public BillRemindersViewModel(IMediator mediator, ICacheInvalidationService? cacheInvalidationService = null, INavigationService? navigationService = null)
    {
        _mediator = mediator;
        _cacheInvalidationService = cacheInvalidationService;
        _navigationService = navigationService;
        if (_cacheInvalidationService != null)
            _cacheInvalidationService.CacheInvalidated += OnCacheInvalidated;
    }

    /// <summary>
    /// Only CacheType.All marks the view stale; other cache types are ignored.
    /// </summary>
    private void OnCacheInvalidated(object? sender, CacheInvalidatedEventArgs e)
    {
        if (e.CacheType == CacheType.All)
            _needsReload = true;
    }

    /// <summary>
    /// Loads every time the view is entered; the stale flag is cleared here and ClearDirty is
    /// called for CacheType.All.
    /// </summary>
    public void OnNavigatedTo(object? parameter)
    {
        if (_needsReload)
        {
            _needsReload = false;
            _cacheInvalidationService?.ClearDirty(CacheType.All);
        }
        _ = LoadBillsAsync();
    }

    public void OnNavigatedFrom() { }

    /// <summary>
    /// The instance is kept for reuse only while one of the four dialogs is open, so navigating
    /// away mid-dialog can bring it back as it was.
    /// </summary>
    public bool ShouldCache => IsDialogOpen || IsDeleteDialogOpen || IsHistoryDialogOpen || IsDeletePaymentDialogOpen;

    /// <summary>
    /// Reloads only if an invalidation arrived while cached; the change notifications make bindings
    /// re-read the dialog state after restore.
    /// </summary>
    public void OnRestoredFromCache()
    {
        if (_needsReload)
        {
            _needsReload = false;
            _ = LoadBillsAsync();
        }

        OnPropertyChanged(nameof(DialogViewModel));
        OnPropertyChanged(nameof(IsDialogOpen));
        OnPropertyChanged(nameof(IsDeleteDialogOpen));
        OnPropertyChanged(nameof(IsHistoryDialogOpen));
    }

    [RelayCommand]
    private async Task LoadBillsAsync()
    {
        IsLoading = true;
        ClearError();

        try
        {
            // Inactive reminders are fetched too because the Inactive filter is applied locally.
            var query = new GetBillRemindersQuery(IncludeInactive: true);
            var result = await _mediator.Send(query);

            _allBills = [.. result];
            UpdateSummary();
            ApplyFilterAndSort();
        }
        catch (Exception ex)
        {
            // On failure _allBills and Bills keep their previous contents.
            SetError($"Failed to load bill reminders: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
            OnPropertyChanged(nameof(ShowEmptyState));
        }
    }

    /// <summary>
    /// The windows are inclusive and overlap: with today as day D, a bill due D+7 counts in both
    /// week and month, D+8 only in month, and one due before D in neither. Amounts sum
    /// AmountRemainingThisCycle, not EstimatedAmount.
    /// </summary>
    private void UpdateSummary()
    {
        var today = DateOnly.FromDateTime(DateTime.Today);
        var weekEnd = today.AddDays(7);
        var monthEnd = today.AddDays(30);

        // Paused reminders never contribute to any total.
        var activeBills = _allBills.Where(b => b.IsActive).ToList();

        // Overdue
        var overdue = activeBills.Where(b => b.IsOverdue).ToList();
        OverdueCount = overdue.Count;
        OverdueAmount = overdue.Sum(b => b.AmountRemainingThisCycle);

        // Due this week
        var dueThisWeek = activeBills.Where(b => b.NextDueDate >= today && b.NextDueDate <= weekEnd).ToList();
        DueThisWeekCount = dueThisWeek.Count;
        DueThisWeekAmount = dueThisWeek.Sum(b => b.AmountRemainingThisCycle);

        // Due this month
        var dueThisMonth = activeBills.Where(b => b.NextDueDate >= today && b.NextDueDate <= monthEnd).ToList();
        DueThisMonthCount = dueThisMonth.Count;
        DueThisMonthAmount = dueThisMonth.Sum(b => b.AmountRemainingThisCycle);
    }

    private void ApplyFilterAndSort()
    {
        var today = DateOnly.FromDateTime(DateTime.Today);
        var weekEnd = today.AddDays(7);
        var monthEnd = today.AddDays(30);

        // Uses the same 7- and 30-day windows as UpdateSummary. Active and any unlisted filter
        // value fall to the default arm. The LINQ chain is lazy and runs only when the rows are
        // enumerated below.
        IEnumerable<BillReminderDto> filtered = _allBills;

        // Apply filter
        filtered = Filter switch
        {
            BillReminderFilter.Overdue => filtered.Where(b => b.IsActive && b.IsOverdue),
            BillReminderFilter.DueThisWeek => filtered.Where(b => b.IsActive && b.NextDueDate >= today && b.NextDueDate <= weekEnd),
            BillReminderFilter.DueThisMonth => filtered.Where(b => b.IsActive && b.NextDueDate >= today && b.NextDueDate <= monthEnd),
            BillReminderFilter.Inactive => filtered.Where(b => !b.IsActive),
            _ => filtered.Where(b => b.IsActive)
        };

        // Apply search
        if (!string.IsNullOrWhiteSpace(SearchText))
        {
            // Matches a case-insensitive substring of payee, suggested category or notes; a null
            // category or note never matches.
            var search = SearchText.ToLowerInvariant();
            filtered = filtered.Where(b =>
                b.Payee.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                (b.SuggestedCategoryName?.Contains(search, StringComparison.OrdinalIgnoreCase) ?? false) ||
                (b.Notes?.Contains(search, StringComparison.OrdinalIgnoreCase) ?? false));
        }

        // Apply sort
        filtered = Sort switch
        {
            BillReminderSort.Payee => filtered.OrderBy(b => b.Payee),
            BillReminderSort.Amount => filtered.OrderByDescending(b => b.EstimatedAmount),
            _ => filtered.OrderBy(b => b.IsOverdue ? 0 : 1).ThenBy(b => b.NextDueDate).ThenBy(b => b.Payee)
        };

        // Update collection
        var selectedId = SelectedBill?.Id;
        // The selected id is read before clearing because the old row objects are discarded.
        Bills.Clear();
        // Default due-date order puts overdue bills first, then the earliest NextDueDate, then
        // payee, so two non-overdue bills due the same day sort alphabetically. Payee sorts
        // ascending, Amount by EstimatedAmount descending.
        foreach (var dto in filtered)
        {
            var vm = CreateItemViewModel(dto);
            Bills.Add(vm);
        }

        // Only a bill shown in the detail panel is carried over; a row merely selected in the grid
        // does not open the panel.
        if (selectedId != null && IsDetailPanelVisible)
        {
            // Looks in _allBills, not Bills, so a bill hidden by the current filter stays in the
            // detail panel as a standalone row object; only a bill gone from the data closes the
            // panel.
            var selectedDto = _allBills.FirstOrDefault(b => b.Id == selectedId);
            if (selectedDto == null)
                CloseDetailPanel();
            else
                SelectBill(Bills.FirstOrDefault(b => b.Id == selectedId) ?? CreateItemViewModel(selectedDto));
        }

        // HasBills is computed from Bills.Count, so its change is raised by hand.
        OnPropertyChanged(nameof(HasBills));
        OnPropertyChanged(nameof(ShowEmptyState));
    }

    /// <summary>
    /// Routes every row action back into this class, so row buttons and the selected-bill commands
    /// share one path.
    /// </summary>
    private BillReminderItemViewModel CreateItemViewModel(BillReminderDto dto)
    {
        return new BillReminderItemViewModel(dto)
        {
            OnSelected = SelectBill,
            OnEditRequested = EditBill,
            OnMarkPaidRequested = MarkBillPaid,
            OnTogglePauseRequested = TogglePauseBill,
            OnDeleteRequested = ConfirmDeleteBill,
            OnViewHistoryRequested = ViewBillHistory
        };
    }

    /// <summary>
    /// Clears the previous row's flag first, so at most one row is marked selected.
    /// </summary>
    private void SelectBill(BillReminderItemViewModel bill)
    {
        if (SelectedBill != null)
            SelectedBill.IsSelected = false;

        bill.IsSelected = true;
        SelectedBill = bill;
        IsDetailPanelVisible = true;
    }

    [RelayCommand]
    private void CloseDetailPanel()
    {
        if (SelectedBill != null)
            SelectedBill.IsSelected = false;

        SelectedBill = null;
        IsDetailPanelVisible = false;
    }

    [RelayCommand]
    private void CreateBill()
    {
        // A fresh dialog view model per open; saving triggers invalidation, close and reload
        // through OnBillSaved.
        DialogViewModel = new BillReminderDialogViewModel(_mediator)
        {
            OnSaved = OnBillSaved,
            OnCancelled = CloseDialog
        };
        IsDialogOpen = true;
    }

    private void EditBill(BillReminderItemViewModel bill)
    {
        BillBeingModified = bill;
        DialogViewModel = new BillReminderDialogViewModel(_mediator)
        {
            OnSaved = OnBillSaved,
            OnCancelled = CloseDialog
        };
        // The dialog is filled from the row's DTO before it is shown.
        DialogViewModel.LoadForEdit(bill.GetDto());
        IsDialogOpen = true;
    }

    [RelayCommand]
    private void EditSelectedBill()
    {
        if (SelectedBill != null)
            EditBill(SelectedBill);
    }

    /// <summary>
    /// Invalidates first so other views learn of the change; the reload is started without
    /// awaiting.
    /// </summary>
    private void OnBillSaved()
    {
        _cacheInvalidationService?.InvalidateAll("BillSaved");
        CloseDialog();
        _ = LoadBillsAsync();
    }

    private void CloseDialog()
    {
        IsDialogOpen = false;
        DialogViewModel = null;
        BillBeingModified = null;
    }

    /// <summary>
    /// Does nothing if there is no main window, and reloads only when the dialog reports that a
    /// payment was recorded.
    /// </summary>
    private async void MarkBillPaid(BillReminderItemViewModel bill)
    {
        var window = App.MainWindow;
        if (window == null)
            return;

        var paymentRecorded = await MarkBillPaidDialog.ShowAsync(window, _mediator, bill.GetDto());
        if (paymentRecorded)
        {
            _cacheInvalidationService?.InvalidateAll("BillPaymentRecorded");
            await LoadBillsAsync();
        }
    }

    [RelayCommand]
    private void MarkSelectedBillPaid()
    {
        if (SelectedBill != null)
            MarkBillPaid(SelectedBill);
    }

    /// <summary>
    /// Pauses an active reminder and resumes a paused one, then reloads so the row shows its new
    /// state; errors go to SetError.
    /// </summary>
    private async void TogglePauseBill(BillReminderItemViewModel bill)
    {
        try
        {
            if (bill.IsActive)
            {
                await _mediator.Send(new Application.Billing.Commands.PauseBillReminder.PauseBillReminderCommand(bill.Id));
            }
            else
            {
                await _mediator.Send(new Application.Billing.Commands.ResumeBillReminder.ResumeBillReminderCommand(bill.Id));
            }
            await LoadBillsAsync();
        }
        catch (Exception ex)
        {
            SetError($"Failed to toggle pause state: {ex.Message}");
        }
    }

    [RelayCommand]
    private async Task TogglePauseSelectedBillAsync()
    {
        if (SelectedBill != null)
        {
            TogglePauseBill(SelectedBill);
        }
        await Task.CompletedTask;
    }

    private void ConfirmDeleteBill(BillReminderItemViewModel bill)
    {
        BillBeingModified = bill;
        IsDeleteDialogOpen = true;
    }

    [RelayCommand]
    private void DeleteSelectedBill()
    {
        if (SelectedBill != null)
            ConfirmDeleteBill(SelectedBill);
    }

    [RelayCommand]
    private async Task ConfirmDeleteAsync()
    {
        // Nothing to delete unless ConfirmDeleteBill set the target.
        if (BillBeingModified == null)
            return;

        try
        {
            await _mediator.Send(new Application.Billing.Commands.DeleteBillReminder.DeleteBillReminderCommand(BillBeingModified.Id));
            _cacheInvalidationService?.InvalidateAll("BillDeleted");
            // Closes the detail panel if it shows the deleted bill.
            if (SelectedBill?.Id == BillBeingModified.Id)
                CloseDetailPanel();
            await LoadBillsAsync();
        }
        catch (Exception ex)
        {
            SetError($"Failed to delete bill: {ex.Message}");
        }
        finally
        {
            // Runs on success and failure alike, so the confirmation always closes and the target
            // is cleared.
            CancelDelete();
        }
    }

    [RelayCommand]
    private void CancelDelete()
    {
        IsDeleteDialogOpen = false;
        BillBeingModified = null;
    }

    private void ViewBillHistory(BillReminderItemViewModel bill)
    {
        BillBeingModified = bill;

        // CloseRequested only hides the dialog; HistoryDialogViewModel and BillBeingModified stay
        // set until CloseHistoryDialog runs.
        var viewModel = new BillHistoryViewModel(bill.GetDto(), _mediator, _navigationService);
        viewModel.CloseRequested += () => IsHistoryDialogOpen = false;
        viewModel.DeletePaymentRequested += RequestDeletePayment;

        HistoryDialogViewModel = viewModel;
        IsHistoryDialogOpen = true;
    }

    /// <summary>
    /// The sign is dropped for display: an amount of -42.5 becomes 42.5 in the current culture's
    /// currency format, followed by the paid date.
    /// </summary>
    private void RequestDeletePayment(Guid paymentId, decimal amount, DateOnly paidDate)
    {
        PaymentBeingDeletedId = paymentId;
        PaymentBeingDeletedSummary = $"{Math.Abs(amount):C} on {paidDate:MMM d, yyyy}";
        IsDeletePaymentDialogOpen = true;
    }

    [RelayCommand]
    private void CancelDeletePayment()
    {
        IsDeletePaymentDialogOpen = false;
        PaymentBeingDeletedId = null;
        PaymentBeingDeletedSummary = string.Empty;
    }

    [RelayCommand]
    private async Task ConfirmDeletePaymentAsync()
    {
        if (BillBeingModified == null || PaymentBeingDeletedId == null)
            return;

        // Both ids are copied before the await because CancelDeletePayment in the finally block
        // resets PaymentBeingDeletedId.
        var billId = BillBeingModified.Id;
        var paymentId = PaymentBeingDeletedId.Value;

        try
        {
            await _mediator.Send(new Application.Billing.Commands.DeleteBillPayment.DeleteBillPaymentCommand(billId, paymentId));
            _cacheInvalidationService?.InvalidateAll("BillPaymentDeleted");

            // Remove the payment locally instead of closing the dialog
            HistoryDialogViewModel?.RemovePaymentFromList(paymentId);

            // The history dialog stays open with the payment already removed, while the reload
            // refreshes the rows and totals.
            await LoadBillsAsync();
        }
        catch (Exception ex)
        {
            SetError($"Failed to delete payment: {ex.Message}");
        }
        finally
        {
            CancelDeletePayment();
        }
    }

    [RelayCommand]
    private void ViewSelectedBillHistory()
    {
        if (SelectedBill != null)
            ViewBillHistory(SelectedBill);
    }

    [RelayCommand]
    private void CloseHistoryDialog()
    {
        IsHistoryDialogOpen = false;
        HistoryDialogViewModel = null;
        BillBeingModified = null;
    }

    /// <summary>
    /// Any filter, sort or search change recomputes the rows from _allBills without a query.
    /// </summary>
    partial void OnFilterChanged(BillReminderFilter value) => ApplyFilterAndSort();
    partial void OnSortChanged(BillReminderSort value) => ApplyFilterAndSort();
    partial void OnSearchTextChanged(string value) => ApplyFilterAndSort();

    public static IReadOnlyList<string> SortOptions { get; } = ["Due Date", "Payee", "Amount"];
}
