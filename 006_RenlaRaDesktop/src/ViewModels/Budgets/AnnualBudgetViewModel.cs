/*
 * Drives the yearly budget screen: it fetches all budgets through the mediator, picks one for the
 * selected year, loads that budget's annual view and wraps each category in a row view model. The
 * wrapped rows are filtered into the list the screen binds to. Changing the selected budget or the
 * selected year runs handlers that keep the two in step; the IsLoading flag suppresses those
 * handlers while a full load is running. Every edit sends a mediator command, marks shared caches
 * invalid where a service is present, and then reloads either the whole budget list or only the
 * annual view. Dialogs are modelled as open flags plus the input properties they edit.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Budgets.DTOs;
using RenlaRa.Application.Budgets.Commands.CreateBudget;
using RenlaRa.Application.Budgets.Commands.UpdateBudget;
using RenlaRa.Application.Budgets.Commands.DeleteBudget;
using RenlaRa.Application.Budgets.Commands.UpdateBudgetCategory;
using RenlaRa.Application.Budgets.Commands.RemoveBudgetCategory;
using RenlaRa.Application.Budgets.Commands.AdjustRollover;
using RenlaRa.Application.Budgets.Queries.GetBudgets;
using RenlaRa.Application.Budgets.Queries.GetAnnualBudgetView;
using RenlaRa.Application.Budgets.Services;
using RenlaRa.Desktop.Services;

namespace RenlaRa.Desktop.ViewModels.Budgets;

public partial class AnnualBudgetViewModel : ViewModelBase, INavigationAware, ICacheableViewModel
{
    /// <summary>
    /// Sends every query and command; each load and edit in this class goes through it.
    /// </summary>
    private readonly IMediator _mediator;
    /// <summary>
    /// These four services are never called directly here; they are only handed on to each new
    /// budget wizard.
    /// </summary>
    private readonly IBudgetTemplateService _templateService;
    private readonly IAIBudgetService _aiBudgetService;
    private readonly ISmartBudgetAllocator _smartAllocator;
    private readonly ICategoryPriorityService _priorityService;
    /// <summary>
    /// Optional service; every use is null-conditional, so without it cache events are neither
    /// raised nor received.
    /// </summary>
    private readonly ICacheInvalidationService? _cacheInvalidationService;
    /// <summary>
    /// Set when another view model invalidates all caches; it is consumed on the next navigation or
    /// cache restore.
    /// </summary>
    private bool _needsReload;

    [ObservableProperty]
    private AnnualBudgetViewDto? _annualView;

    [ObservableProperty]
    private BudgetDto? _selectedBudget;

    [ObservableProperty]
    private int _selectedYear;

    [ObservableProperty]
    private string _searchText = string.Empty;

    [ObservableProperty]
    private BudgetCategoryRowViewModel? _selectedCategoryRow;

    [ObservableProperty]
    private bool _isCategoryDialogOpen;

    [ObservableProperty]
    private bool _isCreateBudgetDialogOpen;

    [ObservableProperty]
    private bool _isRolloverDialogOpen;

    [ObservableProperty]
    private bool _isDeleteDialogOpen;

    // Internal dialogs replacing page-level Window dialogs
    [ObservableProperty]
    private BudgetWizardViewModel? _wizardViewModel;
    /// <summary>
    /// Raised after the wizard has initialised; the subscriber is expected to show it. With no
    /// subscriber, the wizard is built but not displayed.
    /// </summary>
    public event Func<BudgetWizardViewModel, Task>? WizardOpenRequested;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowMonthlyView))]
    [NotifyPropertyChangedFor(nameof(ShowAnnualView))]
    private bool _isMonthlyViewActive = true;

    [ObservableProperty]
    private int _focusedMonth;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsMonthlyDetailMode))]
    [NotifyPropertyChangedFor(nameof(IsQuarterlyDetailMode))]
    private DetailViewMode _detailViewMode = DetailViewMode.Monthly;

    // Edit Budget Dialog State
    [ObservableProperty]
    private bool _isEditBudgetDialogOpen;

    [ObservableProperty]
    private bool _isDeleteBudgetDialogOpen;

    [ObservableProperty]
    private string _editedBudgetName = string.Empty;

    [ObservableProperty]
    private string _editedBudgetDescription = string.Empty;

    // Create Category Dialog State
    [ObservableProperty]
    private BudgetCategoryDialogViewModel? _categoryDialogViewModel;

    // Create Budget Dialog State
    [ObservableProperty]
    private string _newBudgetName = string.Empty;

    [ObservableProperty]
    private bool _copyFromExisting;

    [ObservableProperty]
    private BudgetDto? _copySourceBudget;

    // Rollover Adjustment Dialog State
    [ObservableProperty]
    private decimal _rolloverAdjustmentAmount;

    [ObservableProperty]
    private string _rolloverAdjustmentReason = string.Empty;

    /// <summary>
    /// Computed properties without backing fields do not raise change events on their own, which is
    /// why the load methods raise them by name.
    /// </summary>
    public bool IsMonthlyDetailMode => DetailViewMode == DetailViewMode.Monthly;
    public bool IsQuarterlyDetailMode => DetailViewMode == DetailViewMode.Quarterly;
    public bool HasBudget => AnnualView != null;
    /// <summary>
    /// Depends on IsLoading as well as AnnualView, so it is re-announced when a load finishes.
    /// </summary>
    public bool ShowEmptyState => !HasBudget && !IsLoading;

    public string[] MonthNames { get; } = { "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };
    public string[] FullMonthNames { get; } = { "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" };

    public List<MonthOption> AvailableMonths { get; private set; } = new();

    // Summary stats
    public decimal GrandTotalBudget => AnnualView?.GrandTotalBudget ?? 0;
    public decimal GrandTotalActual => AnnualView?.GrandTotalActual ?? 0;
    public decimal GrandTotalVariance => AnnualView?.GrandTotalVariance ?? 0;
    public decimal GrandTotalRemaining => GrandTotalBudget - GrandTotalActual;
    /// <summary>
    /// Actual spending as a share of the budget, rounded and capped at 100. For example, 1,250
    /// spent of 1,000 gives 125, shown as 100. Decimal Math.Round rounds halves to even, so 12.5
    /// becomes 12. A zero or negative budget gives 0.
    /// </summary>
    public int BudgetUsedPercent => GrandTotalBudget > 0
        ? (int)Math.Min(100, Math.Round(GrandTotalActual / GrandTotalBudget * 100))
        : 0;

    // Monthly view properties
    public bool ShowMonthlyView => IsMonthlyViewActive && HasBudget;
    public bool ShowAnnualView => !IsMonthlyViewActive && HasBudget;

    /// <summary>
    /// Indexes each row's Months by FocusedMonth - 1, so FocusedMonth must stay within 1 to 12. The
    /// month navigation commands wrap to keep it there.
    /// </summary>
    public decimal FocusedMonthBudget => CategoryRows.Sum(r => r.Months[FocusedMonth - 1].Budget);
    public decimal FocusedMonthActual => CategoryRows.Sum(r => r.Months[FocusedMonth - 1].Actual);
    public decimal FocusedMonthRemaining => FocusedMonthBudget - FocusedMonthActual;
    public int FocusedMonthUsedPercent => FocusedMonthBudget > 0
        ? (int)Math.Min(100, Math.Round(FocusedMonthActual / FocusedMonthBudget * 100))
        : 0;
    /// <summary>
    /// Unlike the sums above, this name is guarded against an out-of-range month and falls back to
    /// "Unknown".
    /// </summary>
    public string FocusedMonthName => FocusedMonth >= 1 && FocusedMonth <= 12
        ? FullMonthNames[FocusedMonth - 1]
        : "Unknown";

    public ObservableCollection<BudgetDto> Budgets { get; } = new();
    public ObservableCollection<int> AvailableYears { get; } = new();
    public ObservableCollection<BudgetCategoryRowViewModel> CategoryRows { get; } = new();

    // Filtered collections
    public ObservableCollection<BudgetCategoryRowViewModel> FilteredCategoryRows { get; } = new();

    public AnnualBudgetViewModel(
        IMediator mediator,
        IBudgetTemplateService templateService,
        IAIBudgetService aiBudgetService,
        ISmartBudgetAllocator smartAllocator,
        ICategoryPriorityService priorityService,
        ICacheInvalidationService? cacheInvalidationService = null)
    {
        _mediator = mediator;
        _templateService = templateService;
        _aiBudgetService = aiBudgetService;
        _smartAllocator = smartAllocator;
        _priorityService = priorityService;
        _cacheInvalidationService = cacheInvalidationService;

        // Subscribe to cache invalidation events
        if (_cacheInvalidationService != null)
        {
            // The handler only sets a flag; the reload itself waits for OnNavigatedTo or
            // OnRestoredFromCache.
            _cacheInvalidationService.CacheInvalidated += OnCacheInvalidated;
        }

        // Initialize year options
        var currentYear = DateTime.Today.Year;
        // Offers five years centred on today, for example 2023 to 2027 when the current year is
        // 2025.
        for (int y = currentYear - 2; y <= currentYear + 2; y++)
        {
            AvailableYears.Add(y);
        }
        // The change handlers for this and for FocusedMonth run here too, against empty
        // collections.
        SelectedYear = currentYear;

        // Initialize month options
        for (int m = 1; m <= 12; m++)
        {
            AvailableMonths.Add(new MonthOption { Month = m, Name = FullMonthNames[m - 1] });
        }

        // Set focused month to current month
        FocusedMonth = DateTime.Today.Month;
    }

    /// <summary>
    /// Handles cache invalidation events from other ViewModels.
    /// </summary>
    private void OnCacheInvalidated(object? sender, CacheInvalidatedEventArgs e)
    {
        // Only a full invalidation requests a reload; narrower cache types are ignored.
        if (e.CacheType == CacheType.All)
        {
            _needsReload = true;
        }
    }

    public void OnNavigatedTo(object? parameter)
    {
        // The flag and the shared dirty mark are cleared, but LoadAsync runs on every navigation
        // either way.
        if (_needsReload)
        {
            _needsReload = false;
            _cacheInvalidationService?.ClearDirty(CacheType.All);
        }
        // Fire-and-forget; any failure surfaces through SetError inside LoadAsync.
        _ = LoadAsync();
    }

    public void OnNavigatedFrom() { }

    // Caching support: keep ViewModel alive when in overlay state
    public bool ShouldCache => IsCategoryDialogOpen || IsCreateBudgetDialogOpen || IsRolloverDialogOpen || IsDeleteDialogOpen;

    /// <summary>
    /// Unlike navigation, a cache restore reloads only when an invalidation arrived while the view
    /// model was cached.
    /// </summary>
    public void OnRestoredFromCache()
    {
        // Restore data if needed
        if (_needsReload)
        {
            _needsReload = false;
            _ = LoadAsync();
        }
        // Force UI refresh for all dialog properties to ensure bindings work after cache restore
        OnPropertyChanged(nameof(CategoryDialogViewModel));
        // Re-raises every flag that ShouldCache checks, plus the category dialog model, so a
        // restored view rebinds to any open overlay.
        OnPropertyChanged(nameof(IsCategoryDialogOpen));
        OnPropertyChanged(nameof(IsCreateBudgetDialogOpen));
        OnPropertyChanged(nameof(IsRolloverDialogOpen));
        OnPropertyChanged(nameof(IsDeleteDialogOpen));
    }

    [RelayCommand]
    private async Task LoadAsync()
    {
        // IsLoading stays true across the SelectedBudget and SelectedYear writes below. This keeps
        // their change handlers from starting a second, overlapping annual-view load.
        IsLoading = true;
        ClearError();

        try
        {
            // Replaces the cached list in place, so bindings to Budgets keep the same collection
            // instance.
            var budgets = await _mediator.Send(new GetBudgetsQuery());
            Budgets.Clear();
            foreach (var b in budgets)
                Budgets.Add(b);

            // If we have budgets, get annual view for selected year
            SelectedBudget = Budgets.FirstOrDefault(b => b.Year == SelectedYear && b.IsActive)
                ?? Budgets.FirstOrDefault(b => b.Year == SelectedYear)
                ?? Budgets.FirstOrDefault();

            // Selection order: an active budget for the selected year, then any budget for that
            // year, then the first budget overall. If 2025 is selected and only a 2024 budget
            // exists, the 2024 budget is chosen and the year moves to 2024.
            if (SelectedBudget != null)
            {
                // This write does not trigger the year handler because loading is still flagged,
                // so the annual view is loaded explicitly on the next line.
                SelectedYear = SelectedBudget.Year;
                await LoadAnnualViewAsync();
            }
            else
            {
                AnnualView = null;
                CategoryRows.Clear();
            }
        }
        catch (Exception ex)
        {
            SetError($"Failed to load budgets: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
            // Announced in finally so the empty state is correct after both success and failure.
            OnPropertyChanged(nameof(HasBudget));
            OnPropertyChanged(nameof(ShowEmptyState));
        }
    }

    partial void OnSelectedBudgetChanged(BudgetDto? value)
    {
        // A null selection is ignored here; clearing the view for a year with no budget is handled
        // by the year handler.
        if (value != null && !IsLoading)
        {
            // The year is synced first, so the year handler sees a match and does nothing. The
            // annual view is then loaded once.
            SelectedYear = value.Year;
            _ = LoadAnnualViewAsync();
        }
    }

    /// <summary>
    /// This runs when SelectedBudget's handler writes SelectedYear, too. A year that already
    /// matches the selected plan keeps that plan, so the loop stops after one round.
    /// </summary>
    partial void OnSelectedYearChanged(int value)
    {
        // When year changes manually, try to find a budget for that year
        if (!IsLoading && SelectedBudget?.Year != value)
        {
            // Same preference as LoadAsync, but without the fallback to another year.
            var budgetForYear = Budgets.FirstOrDefault(b => b.Year == value && b.IsActive)
                ?? Budgets.FirstOrDefault(b => b.Year == value);

            if (budgetForYear != null)
            {
                SelectedBudget = budgetForYear;
            }
            else
            {
                // No budget for this year
                SelectedBudget = null;
                // The view is cleared directly, because a null SelectedBudget does not trigger a
                // load or a clear in its own handler.
                AnnualView = null;
                CategoryRows.Clear();
                OnPropertyChanged(nameof(HasBudget));
                OnPropertyChanged(nameof(ShowEmptyState));
            }
        }
    }

    private async Task LoadAnnualViewAsync()
    {
        // Uses the current SelectedYear alongside the budget id, so callers set the year before
        // calling.
        if (SelectedBudget == null) return;

        try
        {
            var query = new GetAnnualBudgetViewQuery(SelectedBudget.Id, SelectedYear);

            var result = await _mediator.Send(query);
            // The rows are rebuilt from the result. A null result leaves CategoryRows empty and
            // HasBudget false.
            AnnualView = result;
            // Clear all category rows
            CategoryRows.Clear();

            if (AnnualView != null)
            {
                foreach (var row in AnnualView.Categories)
                {
                    // Each row takes the current focused month and callbacks into this view model,
                    // so edit, delete and rollover actions on a row open this screen's dialogs.
                    var rowVm = new BudgetCategoryRowViewModel(row)
                    {
                        FocusedMonth = FocusedMonth,
                        OnEditRequested = EditCategory,
                        OnDeleteRequested = ConfirmDeleteCategory,
                        OnAdjustRolloverRequested = ShowAdjustRolloverDialog
                    };
                    CategoryRows.Add(rowVm);
                }
            }

            // Notify all summary properties
            OnPropertyChanged(nameof(HasBudget));
            // These properties are derived from AnnualView and CategoryRows and are refreshed by
            // name after every rebuild.
            OnPropertyChanged(nameof(ShowMonthlyView));
            OnPropertyChanged(nameof(ShowAnnualView));
            OnPropertyChanged(nameof(GrandTotalBudget));
            OnPropertyChanged(nameof(GrandTotalActual));
            OnPropertyChanged(nameof(GrandTotalVariance));
            OnPropertyChanged(nameof(GrandTotalRemaining));
            OnPropertyChanged(nameof(BudgetUsedPercent));

            RefreshMonthlyViewProperties();
            // Runs last so the filtered list reflects the freshly built rows.
            ApplyFilter();
        }
        catch (Exception ex)
        {
            SetError($"Failed to load annual view: {ex.Message}");
        }
    }

    private void RefreshMonthlyViewProperties()
    {
        OnPropertyChanged(nameof(FocusedMonthName));
        OnPropertyChanged(nameof(FocusedMonthBudget));
        OnPropertyChanged(nameof(FocusedMonthActual));
        OnPropertyChanged(nameof(FocusedMonthRemaining));
        OnPropertyChanged(nameof(FocusedMonthUsedPercent));
    }

    partial void OnSearchTextChanged(string value)
    {
        ApplyFilter();
    }

    /// <summary>
    /// Rows keep their own copy of the focused month, so each row is updated. Filtering is then
    /// rerun, because the search also matches that month's amounts.
    /// </summary>
    partial void OnFocusedMonthChanged(int value)
    {
        RefreshMonthlyViewProperties();
        // Update month for all category rows
        foreach (var row in CategoryRows)
        {
            row.FocusedMonth = value;
        }
        ApplyFilter();
    }

    [RelayCommand]
    private void ClearSearch()
    {
        SearchText = string.Empty;
    }

    private void ApplyFilter()
    {
        FilteredCategoryRows.Clear();
        // Matching is case-insensitive on the trimmed text. An empty search keeps every row.
        var search = SearchText?.Trim().ToLowerInvariant() ?? string.Empty;

        foreach (var row in CategoryRows)
        {
            // Apply search filter only
            if (!string.IsNullOrEmpty(search))
            {
                // Amounts are compared as whole-unit currency strings in the current culture.
                // Under en-US, a budget of 1250 reads "$1,250", so a search for "1,2" matches it.
                var matchesSearch = row.CategoryName.ToLowerInvariant().Contains(search)
                    || row.FocusedMonthBudget.ToString("C0").ToLowerInvariant().Contains(search)
                    || row.FocusedMonthActual.ToString("C0").ToLowerInvariant().Contains(search);
                if (!matchesSearch) continue;
            }

            FilteredCategoryRows.Add(row);
        }
    }

    /// <summary>
    /// Each open builds a fresh wizard, so earlier wizard state is not carried over.
    /// </summary>
    [RelayCommand]
    private async Task ShowCreateBudgetDialogAsync()
    {
        // Open the new BudgetWizardView window
        WizardViewModel = new BudgetWizardViewModel(_mediator, _templateService, _aiBudgetService, _smartAllocator, _priorityService)
        {
            OnCancelled = CloseWizard,
            OnBudgetCreated = OnWizardBudgetCreated
        };

        // The wizard is initialised before it is handed to subscribers.
        await WizardViewModel.InitializeAsync();
        if (WizardOpenRequested != null) await WizardOpenRequested(WizardViewModel);
    }

    private void CloseWizard()
    {
        WizardViewModel = null;
    }

    /// <summary>
    /// Async void because it is used as a callback. Exceptions from LoadAsync are already caught
    /// inside it.
    /// </summary>
    private async void OnWizardBudgetCreated(Guid budgetId)
    {
        CloseWizard();
        // After this reload IsLoading is false, so the selection below triggers the budget
        // handler. That handler syncs the year and loads the new budget's annual view. An unknown
        // id leaves nothing selected.
        await LoadAsync();
        // Navigate to the newly created budget
        SelectedBudget = Budgets.FirstOrDefault(b => b.Id == budgetId);
        // Focus on current month for better UX
        IsMonthlyViewActive = true;
        FocusedMonth = DateTime.Today.Month;
    }

    [RelayCommand]
    private void ShowSimpleCreateDialog()
    {
        // The name is prefilled from the selected year, for example "Budget 2025".
        NewBudgetName = $"Budget {SelectedYear}";
        // Copying is offered only when a budget exists. The default source is the one with the
        // highest year; among equal years, the earliest in the list wins, because the sort is
        // stable.
        CopyFromExisting = Budgets.Count > 0;
        // Default to the latest year budget to copy from
        CopySourceBudget = Budgets.OrderByDescending(b => b.Year).FirstOrDefault();
        IsCreateBudgetDialogOpen = true;
    }

    [RelayCommand]
    private async Task CreateBudgetAsync()
    {
        // Validated before any command is sent; the dialog stays open for correction.
        if (string.IsNullOrWhiteSpace(NewBudgetName))
        {
            SetError("Please enter a budget name.");
            return;
        }

        try
        {
            var request = new CreateBudgetRequest
            {
                Name = NewBudgetName,
                Year = SelectedYear,
                CopyFromBudgetId = CopyFromExisting ? CopySourceBudget?.Id : null,
                CopyRollover = false
            };

            var budgetId = await _mediator.Send(new CreateBudgetCommand(request));
            _cacheInvalidationService?.InvalidateAll("BudgetChanged");
            IsCreateBudgetDialogOpen = false;
            NewBudgetName = string.Empty;
            // The reload runs before selecting so the new budget is in Budgets. Selecting it
            // triggers the budget handler, which moves the year and loads its view.
            await LoadAsync();

            // Select the new budget
            SelectedBudget = Budgets.FirstOrDefault(b => b.Id == budgetId);
        }
        catch (Exception ex)
        {
            SetError($"Failed to create budget: {ex.Message}");
        }
    }

    [RelayCommand]
    private void CancelCreateBudget()
    {
        IsCreateBudgetDialogOpen = false;
        NewBudgetName = string.Empty;
    }

    [RelayCommand]
    private void ShowEditBudgetDialog()
    {
        if (SelectedBudget == null) return;

        EditedBudgetName = SelectedBudget.Name;
        EditedBudgetDescription = SelectedBudget.Description ?? string.Empty;
        IsEditBudgetDialogOpen = true;
    }

    [RelayCommand]
    private async Task SaveBudgetEditsAsync()
    {
        if (SelectedBudget == null || string.IsNullOrWhiteSpace(EditedBudgetName))
        {
            SetError("Please enter a budget name.");
            return;
        }

        try
        {
            var request = new UpdateBudgetRequest
            {
                BudgetId = SelectedBudget.Id,
                Name = EditedBudgetName,
                Description = string.IsNullOrWhiteSpace(EditedBudgetDescription) ? null : EditedBudgetDescription,
                IsActive = SelectedBudget.IsActive
            };

            await _mediator.Send(new UpdateBudgetCommand(request));
            _cacheInvalidationService?.InvalidateAll("BudgetChanged");
            IsEditBudgetDialogOpen = false;
            // A full reload picks up the new name in the budget list as well as the view.
            await LoadAsync();
        }
        catch (Exception ex)
        {
            SetError($"Failed to update budget: {ex.Message}");
        }
    }

    [RelayCommand]
    private void CancelEditBudget()
    {
        IsEditBudgetDialogOpen = false;
        EditedBudgetName = string.Empty;
        EditedBudgetDescription = string.Empty;
    }

    [RelayCommand]
    private void ShowDeleteBudgetDialog()
    {
        if (SelectedBudget == null) return;
        IsDeleteBudgetDialogOpen = true;
    }

    [RelayCommand]
    private async Task ConfirmDeleteBudgetAsync()
    {
        if (SelectedBudget == null) return;

        try
        {
            // The deleted budget is still selected until LoadAsync picks a replacement by the
            // usual year-first preference.
            await _mediator.Send(new DeleteBudgetCommand(SelectedBudget.Id));
            _cacheInvalidationService?.InvalidateAll("BudgetChanged");
            IsDeleteBudgetDialogOpen = false;
            await LoadAsync();
        }
        catch (Exception ex)
        {
            SetError($"Failed to delete budget: {ex.Message}");
        }
    }

    [RelayCommand]
    private void CancelDeleteBudget()
    {
        IsDeleteBudgetDialogOpen = false;
    }

    [RelayCommand]
    private void ToggleViewMode()
    {
        IsMonthlyViewActive = !IsMonthlyViewActive;
    }

    [RelayCommand]
    private void ToggleDetailViewMode()
    {
        // Flips between the two modes; the same property is also settable directly through
        // SetDetailViewMode.
        DetailViewMode = DetailViewMode == DetailViewMode.Monthly
            ? DetailViewMode.Quarterly
            : DetailViewMode.Monthly;
    }

    [RelayCommand]
    private void SetDetailViewMode(DetailViewMode mode)
    {
        DetailViewMode = mode;
    }

    [RelayCommand]
    private void GoToPreviousMonth()
    {
        // Moving back from January wraps to December. The selected year is not changed.
        if (FocusedMonth > 1)
        {
            FocusedMonth--;
        }
        else
        {
            FocusedMonth = 12;
        }
    }

    [RelayCommand]
    private void GoToNextMonth()
    {
        // Moving forward from December wraps to January, again without changing the year.
        if (FocusedMonth < 12)
        {
            FocusedMonth++;
        }
        else
        {
            FocusedMonth = 1;
        }
    }

    [RelayCommand]
    private async Task CopyBudgetToNextYearAsync()
    {
        if (SelectedBudget == null) return;

        // The copy is named after the source with the year appended, for example "Household" in
        // 2025 becomes "Household (2026)". Rollover is not carried over.
        var nextYear = SelectedBudget.Year + 1;
        try
        {
            var request = new CreateBudgetRequest
            {
                Name = $"{SelectedBudget.Name} ({nextYear})",
                Year = nextYear,
                CopyFromBudgetId = SelectedBudget.Id,
                CopyRollover = false
            };

            var newBudgetId = await _mediator.Send(new CreateBudgetCommand(request));
            _cacheInvalidationService?.InvalidateAll("BudgetChanged");
            // The reload selects by the old SelectedYear, so the copy is picked explicitly
            // afterwards.
            await LoadAsync();

            // Switch to next year; the copy is selected first so the year handler keeps it
            SelectedBudget = Budgets.FirstOrDefault(b => b.Id == newBudgetId);
            // When the copy was found, its handler has already set this year, so this write
            // changes nothing. If the copy was not found, this write lets the year handler pick or
            // clear a budget for the next year.
            SelectedYear = nextYear;
        }
        catch (Exception ex)
        {
            SetError($"Failed to copy budget: {ex.Message}");
        }
    }

    [RelayCommand]
    private void AddCategory()
    {
        if (SelectedBudget == null) return;

        // A new dialog model is bound to the selected budget. Saving and cancelling both route
        // back here, to close it and refresh.
        CategoryDialogViewModel = new BudgetCategoryDialogViewModel(_mediator, SelectedBudget.Id)
        {
            OnSaved = OnCategorySaved,
            OnCancelled = CloseCategoryDialog
        };
        IsCategoryDialogOpen = true;
    }

    private void EditCategory(BudgetCategoryRowViewModel row)
    {
        if (SelectedBudget == null) return;

        SelectedCategoryRow = row;
        // The same dialog as for adding, but preloaded with the row's category and data so it
        // edits in place.
        CategoryDialogViewModel = new BudgetCategoryDialogViewModel(_mediator, SelectedBudget.Id)
        {
            OnSaved = OnCategorySaved,
            OnCancelled = CloseCategoryDialog
        };
        CategoryDialogViewModel.LoadForEdit(row.CategoryId, row.CategoryName, row.GetDto());
        IsCategoryDialogOpen = true;
    }

    private void OnCategorySaved()
    {
        CloseCategoryDialog();
        // Only the annual view is reloaded; the budget list itself is unchanged by a category
        // edit.
        _ = LoadAnnualViewAsync();
    }

    private void CloseCategoryDialog()
    {
        IsCategoryDialogOpen = false;
        // The dialog model and the selected row are dropped together, so a later dialog starts
        // clean.
        CategoryDialogViewModel = null;
        SelectedCategoryRow = null;
    }

    /// <summary>
    /// Only records the row and opens the confirmation. Nothing is removed until ConfirmDeleteAsync
    /// runs.
    /// </summary>
    private void ConfirmDeleteCategory(BudgetCategoryRowViewModel row)
    {
        SelectedCategoryRow = row;
        IsDeleteDialogOpen = true;
    }

    [RelayCommand]
    private async Task ConfirmDeleteAsync()
    {
        // Both the budget and the row chosen in the confirmation are required; without either,
        // nothing is sent.
        if (SelectedBudget == null || SelectedCategoryRow == null) return;

        try
        {
            await _mediator.Send(new RemoveBudgetCategoryCommand(
                SelectedBudget.Id,
                SelectedCategoryRow.CategoryId));
            _cacheInvalidationService?.InvalidateAll("BudgetChanged");

            await LoadAnnualViewAsync();
        }
        catch (Exception ex)
        {
            SetError($"Failed to delete category: {ex.Message}");
        }
        finally
        {
            // Runs in finally so the confirmation closes and the row is cleared even when removal
            // fails.
            CancelDelete();
        }
    }

    [RelayCommand]
    private void CancelDelete()
    {
        IsDeleteDialogOpen = false;
        SelectedCategoryRow = null;
    }

    // Rollover adjustment
    private void ShowAdjustRolloverDialog(BudgetCategoryRowViewModel row)
    {
        SelectedCategoryRow = row;
        // The dialog starts from the row's current rollover amount, and the edited value is sent
        // as the new amount.
        RolloverAdjustmentAmount = row.RolloverAmount;
        RolloverAdjustmentReason = string.Empty;
        IsRolloverDialogOpen = true;
    }

    [RelayCommand]
    private async Task SaveRolloverAdjustmentAsync()
    {
        if (SelectedBudget == null || SelectedCategoryRow == null) return;

        try
        {
            var request = new AdjustRolloverRequest
            {
                BudgetId = SelectedBudget.Id,
                CategoryId = SelectedCategoryRow.CategoryId,
                NewRolloverAmount = RolloverAdjustmentAmount,
                Reason = string.IsNullOrWhiteSpace(RolloverAdjustmentReason) ? null : RolloverAdjustmentReason
            };

            await _mediator.Send(new AdjustRolloverCommand(request));
            _cacheInvalidationService?.InvalidateAll("BudgetChanged");
            IsRolloverDialogOpen = false;
            // The rows are rebuilt after the command, so rollover figures and totals reflect the
            // adjustment.
            await LoadAnnualViewAsync();
        }
        catch (Exception ex)
        {
            SetError($"Failed to adjust rollover: {ex.Message}");
        }
    }

    [RelayCommand]
    private void CancelRolloverAdjustment()
    {
        IsRolloverDialogOpen = false;
        SelectedCategoryRow = null;
    }

    [RelayCommand]
    private void ExportBudget()
    {
    }
}
