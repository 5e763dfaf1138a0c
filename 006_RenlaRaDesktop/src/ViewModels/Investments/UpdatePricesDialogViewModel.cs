using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Investments.Commands.BulkUpdatePrices;
using RenlaRa.Application.Investments.DTOs;
using RenlaRa.Application.Investments.Queries.GetAllSecurities;

namespace RenlaRa.Desktop.ViewModels.Investments;

/// <summary>
/// ViewModel for the Bulk Update Prices dialog.
/// </summary>
public partial class UpdatePricesDialogViewModel : ViewModelBase
{
    /// <summary>
    /// Requests go through MediatR; this dialog never touches storage directly, so load, market
    /// fetch and save are all handlers behind this one dependency.
    /// </summary>
    private readonly IMediator _mediator;
    private readonly ILogger<UpdatePricesDialogViewModel>? _logger;

    [ObservableProperty]
    private bool _isFetchingPrices;

    /// <summary>
    /// Gets the collection of securities for price updates.
    /// </summary>
    public ObservableCollection<PriceUpdateItemViewModel> PriceUpdates { get; } = [];

    [ObservableProperty]
    private string _statusMessage = string.Empty;

    [ObservableProperty]
    private string _fetchStatus = string.Empty;

    /// <summary>
    /// Gets whether any price has been modified.
    /// </summary>
    public bool HasChanges => PriceUpdates.Any(p => p.HasChanged);

    /// <summary>
    /// Gets the count of prices that have been modified.
    /// </summary>
    public int UpdateCount => PriceUpdates.Count(p => p.HasChanged);

    /// <summary>
    /// Gets whether the dialog should close with success.
    /// </summary>
    public bool DialogResult { get; private set; }

    /// <summary>
    /// Action to close the dialog window.
    /// </summary>
    public Action? CloseAction { get; set; }

    /// <summary>
    /// Initializes a new instance of <see cref="UpdatePricesDialogViewModel"/>.
    /// </summary>
    public UpdatePricesDialogViewModel(IMediator mediator, ILogger<UpdatePricesDialogViewModel>? logger = null)
    {
        _mediator = mediator;
        _logger = logger;
        // Fire-and-forget from the constructor: the task is not awaited, so any failure after the
        // first await is caught inside and reported through SetError rather than thrown to the
        // caller.
        LoadSecuritiesAsync();
    }

    /// <summary>
    /// Loads all securities with their current prices.
    /// </summary>
    [RelayCommand]
    private async Task LoadSecuritiesAsync()
    {
        IsLoading = true;
        ClearError();

        try
        {
            var query = new GetAllSecuritiesQuery
            {
                IncludeInactive = false
            };

            var securities = await _mediator.Send(query);

            PriceUpdates.Clear();
            foreach (var security in securities)
            {
                var item = new PriceUpdateItemViewModel(security);
                // HasChanges and UpdateCount are computed over the whole list, so any item
                // property change re-raises both; without this the save count and enablement would
                // go stale.
                item.PropertyChanged += (_, _) =>
                {
                    OnPropertyChanged(nameof(HasChanges));
                    OnPropertyChanged(nameof(UpdateCount));
                };
                PriceUpdates.Add(item);
            }
        }
        catch (Exception ex)
        {
            SetError($"Failed to load securities: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
        }

        // Runs after the finally so the loading flag is already cleared; market prefill is skipped
        // when nothing loaded or the load failed.
        if (PriceUpdates.Count > 0)
        {
            await FetchMarketPricesAsync();
        }
    }

    private async Task FetchMarketPricesAsync()
    {
        IsFetchingPrices = true;
        FetchStatus = "Fetching market prices...";

        try
        {
            var result = await _mediator.Send(new Application.Investments.Queries.FetchMarketPrices.FetchMarketPricesQuery());

            var prefilled = 0;
            foreach (var item in PriceUpdates)
            {
                // Only positive market prices are prefilled; a zero or negative quote leaves the
                // item's NewPrice as it was, and securities absent from the result are untouched.
                if (result.Prices.TryGetValue(item.Id, out var price) && price > 0)
                {
                    item.NewPrice = price;
                    prefilled++;
                }
            }

            FetchStatus = prefilled > 0
                ? $"Prefilled {prefilled} price(s) from market data"
                : "No market prices available";

            // Clears the status after five seconds; the continuation runs off the UI thread, so
            // the assignment is posted back to the dispatcher.
            _ = Task.Delay(5000).ContinueWith(_ => Avalonia.Threading.Dispatcher.UIThread.Post(() => FetchStatus = string.Empty));
        }
        catch (Exception ex)
        {
            // A market fetch failure is only logged and shown as a status; it never sets the
            // dialog error, so manual entry still works.
            _logger?.LogWarning(ex, "Failed to fetch market prices for prefill");
            FetchStatus = "Market data unavailable";
            _ = Task.Delay(3000).ContinueWith(_ => Avalonia.Threading.Dispatcher.UIThread.Post(() => FetchStatus = string.Empty));
        }
        finally
        {
            IsFetchingPrices = false;
        }
    }

    /// <summary>
    /// Saves all price updates.
    /// </summary>
    public async Task<bool> SaveAsync()
    {
        // Nothing changed counts as success so SaveAndClose still closes the dialog.
        if (!HasChanges)
        {
            return true;
        }

        IsLoading = true;
        ClearError();
        StatusMessage = "Updating prices...";

        try
        {
            // Only changed items are sent; HasChanged guarantees NewPrice has a value, which is
            // why the null-forgiving Value is used. Every price is sent as USD.
            var priceUpdates = PriceUpdates
                .Where(p => p.HasChanged)
                .Select(p => new UpdatePriceRequest
                {
                    SecurityId = p.Id,
                    Price = p.NewPrice!.Value,
                    CurrencyCode = "USD"
                })
                .ToList();

            var request = new BulkUpdatePricesCommand
            {
                Prices = priceUpdates,
                PriceDate = DateTime.UtcNow
            };

            var updated = await _mediator.Send(request);

            StatusMessage = $"Updated {updated} price(s) successfully.";
            return true;
        }
        catch (Exception ex)
        {
            SetError($"Failed to update prices: {ex.Message}");
            StatusMessage = string.Empty;
            // Returning false keeps the dialog open with the error shown.
            return false;
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private async Task SaveAndCloseAsync()
    {
        if (await SaveAsync())
        {
            DialogResult = true;
            CloseAction?.Invoke();
        }
    }

    [RelayCommand]
    private void Cancel()
    {
        DialogResult = false;
        CloseAction?.Invoke();
    }

    [RelayCommand]
    private void ClearAllPrices()
    {
        foreach (var item in PriceUpdates)
        {
            // Null means no entry, so HasChanged becomes false for every item and nothing would be
            // saved.
            item.NewPrice = null;
        }
    }

    [RelayCommand]
    private void CopyCurrentPrices()
    {
        foreach (var item in PriceUpdates)
        {
            // Items without a current price are left as they are. Copied prices equal
            // CurrentPrice, so HasChanged stays false for them.
            if (item.CurrentPrice.HasValue)
            {
                item.NewPrice = item.CurrentPrice;
            }
        }
    }
}

/// <summary>
/// ViewModel for a single security in the bulk price update dialog.
/// </summary>
public partial class PriceUpdateItemViewModel : ObservableObject
{
    /// <summary>
    /// Gets the unique identifier of the security.
    /// </summary>
    public Guid Id { get; }

    /// <summary>
    /// Gets the ticker symbol.
    /// </summary>
    public string Symbol { get; }

    /// <summary>
    /// Gets the security name.
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Gets the current price.
    /// </summary>
    public decimal? CurrentPrice { get; }

    /// <summary>
    /// Gets the current price display string.
    /// </summary>
    public string CurrentPriceDisplay => CurrentPrice.HasValue
        ? $"${CurrentPrice:N2}"
        : "N/A";

    /// <summary>
    /// Gets the date of the last price update.
    /// </summary>
    public DateTime? LastPriceDate { get; }

    /// <summary>
    /// Gets the last price date display string.
    /// </summary>
    public string LastPriceDateDisplay => LastPriceDate.HasValue
        ? LastPriceDate.Value.ToLocalTime().ToString("MMM d, yyyy")
        : "Never";

    /// <summary>
    /// Gets or sets the new price to apply.
    /// </summary>
    [ObservableProperty]
    private decimal? _newPrice;

    /// <summary>
    /// Gets whether the new price is different from the current price.
    /// </summary>
    public bool HasChanged => NewPrice.HasValue && NewPrice != CurrentPrice;

    /// <summary>
    /// Gets the price change amount.
    /// </summary>
    public decimal? PriceChange => NewPrice.HasValue && CurrentPrice.HasValue
        ? NewPrice.Value - CurrentPrice.Value
        : null;

    /// <summary>
    /// Gets the price change display string.
    /// </summary>
    public string PriceChangeDisplay
    {
        get
        {
            if (!PriceChange.HasValue) return string.Empty;
            // With no positive current price the percent shows 0. Example: current 50.00, new
            // 55.00 gives change 5.00 and 5.00 / 50.00 * 100 = 10.00%.
            var percentChange = CurrentPrice > 0 ? PriceChange!.Value / CurrentPrice!.Value * 100 : 0;
            // Adds a plus sign for zero or positive changes; negative values carry their own minus
            // from formatting, so 50 to 45 shows "-5.00 (-10.00%)".
            return $"{(PriceChange >= 0 ? "+" : "")}{PriceChange:N2} ({percentChange:N2}%)";
        }
    }

    /// <summary>
    /// Gets whether the price is increasing.
    /// </summary>
    public bool IsPriceUp => PriceChange.HasValue && PriceChange > 0;

    /// <summary>
    /// Gets whether the price is decreasing.
    /// </summary>
    public bool IsPriceDown => PriceChange.HasValue && PriceChange < 0;

    /// <summary>
    /// Initializes a new instance of <see cref="PriceUpdateItemViewModel"/>.
    /// </summary>
    public PriceUpdateItemViewModel(SecurityDto dto)
    {
        Id = dto.Id;
        Symbol = dto.Symbol;
        Name = dto.Name;
        CurrentPrice = dto.LastPrice;
        LastPriceDate = dto.LastPriceDate;
    }

    partial void OnNewPriceChanged(decimal? value)
    {
        // These members are computed from NewPrice and have no backing fields, so each needs its
        // own notification for bindings and the parent's totals to refresh.
        OnPropertyChanged(nameof(HasChanged));
        OnPropertyChanged(nameof(PriceChange));
        OnPropertyChanged(nameof(PriceChangeDisplay));
        OnPropertyChanged(nameof(IsPriceUp));
        OnPropertyChanged(nameof(IsPriceDown));
    }
}
