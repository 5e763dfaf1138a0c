/*
 * Loads every payee through the mediator into a private full list, then filters and sorts that
 * list into the bound Payees collection by the search text. Edits, hide toggles, deletes and
 * closing the payee tools each send or await work, invalidate the payee cache and reload the list.
 * A cache invalidation event only sets a reload flag, which navigation later clears. Dialog state
 * is held in paired flags and view models that are set together when a dialog opens and reset
 * together when it closes.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Payees.Commands.DeletePayeeMaster;
using RenlaRa.Application.Payees.Commands.UpdatePayeeMaster;
using RenlaRa.Application.Payees.DTOs;
using RenlaRa.Application.Payees.Queries.GetAllPayees;
using RenlaRa.Desktop.Services;

namespace RenlaRa.Desktop.ViewModels.Payees;

public partial class PayeesViewModel : ViewModelBase, INavigationAware, ICacheableViewModel
{
    private readonly IMediator _mediator;
    private readonly ICacheInvalidationService? _cacheInvalidationService;
    /// <summary>
    /// Set when an invalidation for all caches or for payees arrives, and cleared when the page is
    /// shown again.
    /// </summary>
    private bool _needsReload;

    [ObservableProperty]
    private PayeeItemViewModel? _selectedPayee;

    [ObservableProperty]
    private string _searchText = string.Empty;

    [ObservableProperty]
    private bool _showHidden;

    [ObservableProperty]
    private int _activePayees;

    [ObservableProperty]
    private int _categorizedPayees;

    // Edit dialog
    [ObservableProperty]
    private bool _isEditDialogOpen;

    [ObservableProperty]
    private PayeeEditorViewModel? _editorViewModel;

    // Delete confirmation
    [ObservableProperty]
    private bool _isDeleteDialogOpen;

    [ObservableProperty]
    private PayeeItemViewModel? _payeeToDelete;

    // Payee Tools
    [ObservableProperty]
    private bool _isPayeeToolsOpen;

    public PayeeToolsViewModel PayeeToolsViewModel { get; }

    public PayeesViewModel(IMediator mediator, ICacheInvalidationService? cacheInvalidationService = null)
    {
        _mediator = mediator;
        _cacheInvalidationService = cacheInvalidationService;
        PayeeToolsViewModel = new PayeeToolsViewModel(mediator);
        PayeeToolsViewModel.OnClose = OnPayeeToolsClosed;

        // Subscribe to cache invalidation
        if (_cacheInvalidationService != null)
        {
            _cacheInvalidationService.CacheInvalidated += OnCacheInvalidated;
        }
    }

    /// <summary>
    /// Only marks the list as stale, so no reload runs while the page may not be visible.
    /// </summary>
    private void OnCacheInvalidated(object? sender, CacheInvalidatedEventArgs e)
    {
        if (e.CacheType == CacheType.All || e.CacheType == CacheType.Payees)
        {
            _needsReload = true;
        }
    }

    public ObservableCollection<PayeeItemViewModel> Payees { get; } = [];

    public bool HasPayees => Payees.Count > 0;
    public bool ShowEmptyState => !HasPayees && !IsLoading;
    /// <summary>
    /// With no payee pending deletion, the lifted comparison of null with 0 yields false.
    /// </summary>
    public bool PayeeHasUsage => PayeeToDelete?.UsageCount > 0;

    /// <summary>
    /// Always reloads; the flag check only clears the stale mark and the service's dirty state for
    /// payees.
    /// </summary>
    public void OnNavigatedTo(object? parameter)
    {
        // Check if we need to reload due to cache invalidation
        if (_needsReload)
        {
            _needsReload = false;
            _cacheInvalidationService?.ClearDirty(CacheType.Payees);
        }

        _ = LoadPayeesAsync();
    }

    public void OnNavigatedFrom()
    {
    }

    /// <summary>
    /// Reports that this view model is not kept in the navigation cache.
    /// </summary>
    public bool ShouldCache => false;

    public void OnRestoredFromCache()
    {
        if (_needsReload)
        {
            _needsReload = false;
            _ = LoadPayeesAsync();
        }
    }

    /// <summary>
    /// The hidden-flag setting is passed to the query, and the result replaces the full list. The
    /// counters use that whole list, before any search filter, so searching never changes them.
    /// Failures are shown through SetError, and the finally block always clears IsLoading.
    /// </summary>
    [RelayCommand]
    private async Task LoadPayeesAsync()
    {
        IsLoading = true;
        ClearError();

        try
        {
            var query = new GetAllPayeesQuery(null, ShowHidden);
            var payees = await _mediator.Send(query);

            _allPayees = payees.ToList();

            ActivePayees = _allPayees.Count(p => !p.IsHidden);
            CategorizedPayees = _allPayees.Count(p => p.DefaultCategoryId.HasValue);

            ApplyFilter();
        }
        catch (Exception ex)
        {
            SetError($"Failed to load payees: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Holds the last loaded payees unfiltered, so a search change can refilter without a new
    /// query.
    /// </summary>
    private List<PayeeMasterDto> _allPayees = [];

    /// <summary>
    /// Looks up only in the currently filtered Payees, so an id not shown there does nothing.
    /// </summary>
    [RelayCommand]
    private void EditPayee(Guid payeeId)
    {
        var payee = Payees.FirstOrDefault(p => p.Id == payeeId);
        if (payee == null) return;

        EditorViewModel = new PayeeEditorViewModel(_mediator, payee.ToDto())
        {
            OnSaved = OnPayeeSaved,
            OnCancelled = CloseEditDialog
        };
        IsEditDialogOpen = true;
    }

    [RelayCommand]
    private async Task ToggleHiddenAsync(Guid payeeId)
    {
        var payee = Payees.FirstOrDefault(p => p.Id == payeeId);
        if (payee == null) return;

        try
        {
            // Only IsHidden is set, to the opposite of the payee's current state.
            var request = new UpdatePayeeMasterRequest
            {
                IsHidden = !payee.IsHidden
            };
            var command = new UpdatePayeeMasterCommand(payeeId, request);
            await _mediator.Send(command);
            // Invalidation and reload happen only after the update succeeds; on failure the error
            // is shown and the list is left as it was.
            _cacheInvalidationService?.InvalidatePayees("PayeeUpdated");
            await LoadPayeesAsync();
        }
        catch (Exception ex)
        {
            SetError($"Failed to update payee: {ex.Message}");
        }
    }

    /// <summary>
    /// Runs as the editor's save callback, so it closes the dialog before reloading.
    /// </summary>
    private async void OnPayeeSaved()
    {
        _cacheInvalidationService?.InvalidatePayees("PayeeSaved");
        CloseEditDialog();
        await LoadPayeesAsync();
    }

    [RelayCommand]
    private void ConfirmDeletePayee(Guid payeeId)
    {
        var payee = Payees.FirstOrDefault(p => p.Id == payeeId);
        if (payee == null) return;

        PayeeToDelete = payee;
        // PayeeHasUsage is computed from PayeeToDelete, so its change must be raised by hand.
        OnPropertyChanged(nameof(PayeeHasUsage));
        IsDeleteDialogOpen = true;
    }

    [RelayCommand]
    private async Task DeletePayeeAsync()
    {
        // With no pending payee, the command does nothing.
        if (PayeeToDelete == null) return;

        try
        {
            var command = new DeletePayeeMasterCommand(PayeeToDelete.Id);
            await _mediator.Send(command);
            _cacheInvalidationService?.InvalidatePayees("PayeeDeleted");
            CloseDeleteDialog();
            await LoadPayeesAsync();
        }
        catch (InvalidOperationException ex)
        {
            SetError(ex.Message);
        }
        catch (Exception ex)
        {
            SetError($"Failed to delete payee: {ex.Message}");
        }
    }

    [RelayCommand]
    private void CloseDeleteDialog()
    {
        IsDeleteDialogOpen = false;
        PayeeToDelete = null;
    }

    [RelayCommand]
    private void CloseEditDialog()
    {
        IsEditDialogOpen = false;
        EditorViewModel = null;
    }

    [RelayCommand]
    private async Task OpenPayeeToolsAsync()
    {
        // The overlay opens before initialization finishes.
        IsPayeeToolsOpen = true;
        await PayeeToolsViewModel.InitializeAsync();
    }

    private async void OnPayeeToolsClosed()
    {
        // Every close invalidates and reloads, whether or not the tools changed anything.
        IsPayeeToolsOpen = false;
        _cacheInvalidationService?.InvalidatePayees("PayeeToolsClosed");
        await LoadPayeesAsync();
    }

    partial void OnSearchTextChanged(string value)
    {
        ApplyFilter();
    }

    partial void OnShowHiddenChanged(bool value)
    {
        // Changing the hidden setting needs a new query, while a search text change only
        // refilters.
        _ = LoadPayeesAsync();
    }

    /// <summary>
    /// Matching ignores case and looks for a substring in the name or the default category name.
    /// For example, "gro" matches a payee named "Grocery Store" or one whose category is
    /// "Groceries". A null category name never matches. The collection is rebuilt in name order,
    /// and the two computed properties are raised because they depend on its count.
    /// </summary>
    private void ApplyFilter()
    {
        IEnumerable<PayeeMasterDto> filtered = _allPayees;

        if (!string.IsNullOrWhiteSpace(SearchText))
        {
            var searchLower = SearchText.ToLowerInvariant();
            filtered = filtered.Where(p =>
                p.Name.ToLowerInvariant().Contains(searchLower) ||
                (p.DefaultCategoryName?.ToLowerInvariant().Contains(searchLower) ?? false));
        }

        filtered = filtered.OrderBy(p => p.Name);

        Payees.Clear();
        foreach (var payee in filtered)
        {
            Payees.Add(new PayeeItemViewModel(payee));
        }

        OnPropertyChanged(nameof(HasPayees));
        OnPropertyChanged(nameof(ShowEmptyState));
    }
}
