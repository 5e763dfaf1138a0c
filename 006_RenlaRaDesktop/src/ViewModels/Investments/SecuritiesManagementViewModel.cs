/*
 * Drives a page that lists securities. Each load sends a query through MediatR and caches the full
 * result, and a filter step rebuilds the bound collection from that cache by search text and
 * symbol order. Navigating to the page or toggling inactive securities reloads from the query,
 * while typing a search only refilters the cache. Adding, editing, saving prices and deleting each
 * send a request or open a modal, then reload on success. Deletion is two-step: a request records
 * the target and opens a confirmation, and confirm or cancel clears it.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Investments.Commands.DeleteSecurity;
using RenlaRa.Application.Investments.Commands.UpdateSecurityPrice;
using RenlaRa.Application.Investments.DTOs;
using RenlaRa.Application.Investments.Queries.GetAllSecurities;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.Views.Investments;

namespace RenlaRa.Desktop.ViewModels.Investments;

/// <summary>
/// ViewModel for security management page with CRUD operations.
/// </summary>
public partial class SecuritiesManagementViewModel : ViewModelBase, INavigationAware
{
    private readonly IMediator _mediator;

    [ObservableProperty]
    private SecurityItemViewModel? _selectedSecurity;

    [ObservableProperty]
    private bool _showInactive;

    [ObservableProperty]
    private bool _isDeleteConfirmDialogOpen;

    [ObservableProperty]
    private SecurityItemViewModel? _securityToDelete;

    /// <summary>
    /// Unfiltered result of the last successful load. ApplyFilter reads it, so search changes never
    /// query again.
    /// </summary>
    private List<SecurityDto> _allSecurities = [];

    public ObservableCollection<SecurityItemViewModel> Securities { get; } = [];

    public bool HasSecurities => Securities.Count > 0;
    /// <summary>
    /// True only when no rows are shown and no load is running, so the empty page does not flash
    /// during a fetch.
    /// </summary>
    public bool ShowEmptyState => !HasSecurities && !IsLoading;

    [ObservableProperty]
    private string _searchText = string.Empty;

    public SecuritiesManagementViewModel(IMediator mediator)
    {
        _mediator = mediator;
    }

    public void OnNavigatedTo(object? parameter)
    {
        // The task is discarded; LoadSecuritiesAsync catches its own exceptions and reports them
        // through SetError.
        _ = LoadSecuritiesAsync();
    }

    public void OnNavigatedFrom()
    {
    }

    partial void OnSearchTextChanged(string value)
    {
        // Refilters the cached list only; no query is sent.
        ApplyFilter();
    }

    partial void OnShowInactiveChanged(bool value)
    {
        // The query's IncludeInactive flag comes from ShowInactive, so the cache must be fetched
        // again rather than refiltered.
        _ = LoadSecuritiesAsync();
    }

    #region Commands

    [RelayCommand]
    private async Task LoadSecuritiesAsync()
    {
        IsLoading = true;
        ClearError();

        try
        {
            var query = new GetAllSecuritiesQuery
            {
                IncludeInactive = ShowInactive
            };

            var securities = await _mediator.Send(query);
            // Replaces the cache wholesale. On failure the previous cache and rows stay as they
            // were.
            _allSecurities = securities.ToList();
            ApplyFilter();
        }
        catch (Exception ex)
        {
            SetError($"Failed to load securities: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private async Task AddSecurityAsync()
    {
        var mainWindow = App.MainWindow;
        // Without an owner window the command silently does nothing.
        if (mainWindow is null) return;

        var vm = new SecurityEditorViewModel(_mediator);
        var dialog = new SecurityEditorDialog
        {
            DataContext = vm
        };

        await dialog.ShowDialog(mainWindow);

        // A cancelled or closed dialog leaves DialogResult false, so the list is only reloaded
        // after a save.
        if (vm.DialogResult)
        {
            await LoadSecuritiesAsync();
        }
    }

    [RelayCommand]
    private async Task EditSecurityAsync(Guid securityId)
    {
        var mainWindow = App.MainWindow;
        if (mainWindow is null) return;

        // The busy state covers the editor's data load, which happens before the dialog exists.
        IsLoading = true;
        
        try
        {
            // Load security data BEFORE showing dialog
            var vm = await SecurityEditorViewModel.CreateForEditAsync(_mediator, securityId);
            
            var dialog = new SecurityEditorDialog
            {
                DataContext = vm
            };

            // Cleared before the modal opens so the page is not shown as busy while the user
            // edits. The finally block also covers a failed load.
            IsLoading = false;

            await dialog.ShowDialog(mainWindow);

            if (vm.DialogResult)
            {
                await LoadSecuritiesAsync();
            }
        }
        catch (Exception ex)
        {
            SetError($"Failed to load security: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private async Task UpdatePriceAsync(Guid securityId)
    {
        Serilog.Log.Debug("[UpdatePrice] Called with securityId: {SecurityId}", securityId);
        
        // Searches the filtered rows, not the cache, so a security hidden by the current search is
        // reported as not found.
        var security = Securities.FirstOrDefault(s => s.Id == securityId);
        if (security is null)
        {
            Serilog.Log.Warning("[UpdatePrice] Security not found: {SecurityId}", securityId);
            SetError("Security not found.");
            return;
        }

        Serilog.Log.Debug("[UpdatePrice] Found security: {Symbol}, NewPrice: {NewPrice}, LastPrice: {LastPrice}", 
            security.Symbol, security.NewPrice, security.LastPrice);

        if (security.NewPrice is null)
        {
            Serilog.Log.Warning("[UpdatePrice] NewPrice is null for {Symbol}", security.Symbol);
            SetError("Please enter a new price first.");
            return;
        }

        // An unchanged price returns quietly, with no error and no request.
        if (security.NewPrice == security.LastPrice)
        {
            Serilog.Log.Debug("[UpdatePrice] No change needed for {Symbol}", security.Symbol);
            return;
        }

        IsLoading = true;
        ClearError();

        try
        {
            Serilog.Log.Information("[UpdatePrice] Updating {Symbol} price to {Price}", security.Symbol, security.NewPrice.Value);
            
            // Same command shape as AutoSavePriceAsync: timestamped with the current UTC time and
            // recorded in price history.
            var command = new UpdateSecurityPriceCommand
            {
                SecurityId = securityId,
                Price = security.NewPrice.Value,
                PriceDate = DateTime.UtcNow,
                RecordHistory = true
            };

            await _mediator.Send(command);
            Serilog.Log.Information("[UpdatePrice] Price updated successfully for {Symbol}", security.Symbol);
            
            // The reload recreates every row item from fresh data through ApplyFilter.
            await LoadSecuritiesAsync();
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "[UpdatePrice] Failed to update price for {Symbol}", security.Symbol);
            SetError($"Failed to update price: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private void DeleteSecurity(Guid securityId)
    {
        var security = Securities.FirstOrDefault(s => s.Id == securityId);
        // Securities marked in use cannot be deleted; the request is ignored without a message.
        if (security is null || security.IsInUse) return;

        SecurityToDelete = security;
        IsDeleteConfirmDialogOpen = true;
    }

    [RelayCommand]
    private async Task ConfirmDeleteAsync()
    {
        if (SecurityToDelete is null) return;

        IsLoading = true;
        ClearError();

        try
        {
            var command = new DeleteSecurityCommand
            {
                SecurityId = SecurityToDelete.Id
            };

            await _mediator.Send(command);
            // The confirmation closes only after the delete succeeds. On failure it stays open
            // with the error set.
            IsDeleteConfirmDialogOpen = false;
            SecurityToDelete = null;
            await LoadSecuritiesAsync();
        }
        catch (Exception ex)
        {
            SetError($"Failed to delete security: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private void CancelDelete()
    {
        IsDeleteConfirmDialogOpen = false;
        SecurityToDelete = null;
    }

    #endregion

    /// <summary>
    /// Matches case-insensitive substrings in either Symbol or Name; for example "ap" matches
    /// symbol "AAPL". Results are sorted by Symbol, and the collection is cleared and refilled, so
    /// every row item is rebuilt on each call.
    /// </summary>
    private void ApplyFilter()
    {
        IEnumerable<SecurityDto> filtered = _allSecurities;

        if (!string.IsNullOrWhiteSpace(SearchText))
        {
            var searchLower = SearchText.ToLowerInvariant();
            filtered = filtered.Where(s => 
                s.Symbol.ToLowerInvariant().Contains(searchLower) ||
                s.Name.ToLowerInvariant().Contains(searchLower));
        }

        filtered = filtered.OrderBy(s => s.Symbol);

        Securities.Clear();
        foreach (var security in filtered)
        {
            var viewModel = new SecurityItemViewModel(security)
            {
                OnPriceChanged = AutoSavePriceAsync
            };
            Securities.Add(viewModel);
        }

        // Notify that these are dependent on items
        OnPropertyChanged(nameof(HasSecurities));
        // Both values derive from Securities.Count, so they are raised by hand after the
        // collection is rebuilt.
        OnPropertyChanged(nameof(ShowEmptyState));
    }

    /// <summary>
    /// Same null and no-change guards as UpdatePriceAsync, but both return silently. It neither
    /// sets IsLoading nor clears a previous error.
    /// </summary>
    private async Task AutoSavePriceAsync(SecurityItemViewModel security)
    {
        if (security.NewPrice is null || security.NewPrice == security.LastPrice)
            return;

        try
        {
            Serilog.Log.Information("[AutoSavePrice] Saving {Symbol} price: {Price}", security.Symbol, security.NewPrice.Value);

            var command = new UpdateSecurityPriceCommand
            {
                SecurityId = security.Id,
                Price = security.NewPrice.Value,
                PriceDate = DateTime.UtcNow,
                RecordHistory = true
            };

            await _mediator.Send(command);
            Serilog.Log.Information("[AutoSavePrice] Price saved successfully for {Symbol}", security.Symbol);

            // Refresh to update the "Updated" date
            var refreshed = _allSecurities.FirstOrDefault(s => s.Id == security.Id);
            // Reloads only when the security is still present in the cache.
            if (refreshed is not null)
            {
                await LoadSecuritiesAsync();
            }
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "[AutoSavePrice] Failed to save price for {Symbol}", security.Symbol);
            SetError($"Failed to save price: {ex.Message}");
        }
    }
}
