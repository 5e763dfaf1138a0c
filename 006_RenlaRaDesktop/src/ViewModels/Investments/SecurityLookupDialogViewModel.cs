/*
 * Backs a dialog that lists securities fetched through MediatR, filters them as the user types,
 * and lets the user pick one or create a new one. Changing the search text starts a search that is
 * not awaited, and blank text falls back to loading every active security, which the constructor
 * also starts. A new security is either built inline from the New fields and inserted as the
 * selection, or created through an outside callback, after which the list reloads and selects the
 * returned Id.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Investments.Commands.CreateSecurity;
using RenlaRa.Application.Investments.DTOs;
using RenlaRa.Application.Investments.Queries.GetAllSecurities;
using RenlaRa.Application.Investments.Queries.SearchSecurities;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Desktop.ViewModels.Investments;

/// <summary>
/// ViewModel for the security lookup dialog.
/// </summary>
public partial class SecurityLookupDialogViewModel : ViewModelBase
{
    private readonly IMediator _mediator;

    [ObservableProperty]
    private SecurityItemViewModel? _selectedSecurity;

    [ObservableProperty]
    private string? _searchText;

    [ObservableProperty]
    private bool _isCreateMode;

    [ObservableProperty]
    private string _newSymbol = string.Empty;

    [ObservableProperty]
    private string _newName = string.Empty;

    [ObservableProperty]
    private SecurityType _newType = SecurityType.Equity;

    [ObservableProperty]
    private string _newExchange = string.Empty;

    [ObservableProperty]
    private decimal? _newInitialPrice;

    /// <summary>
    /// The collection is cleared and refilled in place rather than replaced, and HasResults and
    /// ShowNoResults are derived from it, so both must be raised by hand after each change.
    /// </summary>
    public ObservableCollection<SecurityItemViewModel> Securities { get; } = new();

    public SecurityLookupDialogViewModel(IMediator mediator)
    {
        _mediator = mediator;
        // The dialog opens on the full list of active securities; LoadSecuritiesAsync reports its
        // own failures through SetError.
        _ = LoadSecuritiesAsync();
    }

    public bool HasResults => Securities.Count > 0;

    /// <summary>
    /// True only when a non-blank search has finished with no matches; it reads IsLoading, so it
    /// has to be raised again once loading ends.
    /// </summary>
    public bool ShowNoResults => !HasResults && !string.IsNullOrWhiteSpace(SearchText) && !IsLoading;

    /// <summary>
    /// Wrapper property for the initial price that works with AvaloniaUI's binding.
    /// </summary>
    public string NewPriceText
    {
        // Formats with two decimals, so a stored 12.5 reads back as 12.50; a null price reads as
        // empty.
        get => NewInitialPrice?.ToString("F2") ?? string.Empty;
        set
        {
            // Blank text clears the price, while text that fails to parse in the current culture,
            // or parses below zero such as -3, leaves the previous price untouched.
            if (string.IsNullOrWhiteSpace(value))
            {
                NewInitialPrice = null;
            }
            else if (decimal.TryParse(value, out var priceValue) && priceValue >= 0)
            {
                NewInitialPrice = priceValue;
            }
            // Raised even for rejected input, so the bound box re-reads the getter and shows the
            // last accepted value in its formatted form.
            OnPropertyChanged(nameof(NewPriceText));
        }
    }

    public IReadOnlyList<SecurityType> AvailableTypes { get; } = Enum.GetValues<SecurityType>();

    /// <summary>
    /// When set, the "+ Create" button invokes this callback instead of switching to inline create mode.
    /// Returns the new security's Id (or null if cancelled). The dialog will reload and auto-select it.
    /// </summary>
    public Func<Task<Guid?>>? CreateSecurityExternalAsync { get; set; }

    /// <summary>
    /// Dialog result indicating whether OK was clicked.
    /// </summary>
    public bool DialogResult { get; private set; }

    /// <summary>
    /// Action to close the window.
    /// </summary>
    public Action? CloseAction { get; set; }

    partial void OnSearchTextChanged(string? value)
    {
        // Not awaited, so each keystroke starts its own search and any failure surfaces only
        // through SetError.
        _ = SearchAsync();
    }

    partial void OnNewSymbolChanged(string value)
    {
        OnPropertyChanged(nameof(CanCreateSecurity));
    }

    partial void OnNewNameChanged(string value)
    {
        OnPropertyChanged(nameof(CanCreateSecurity));
    }

    [RelayCommand]
    private async Task LoadSecuritiesAsync()
    {
        IsLoading = true;
        ClearError();

        try
        {
            // Inactive securities are excluded, which also limits what RefreshAndSelectAsync can
            // find and select.
            var query = new GetAllSecuritiesQuery { IncludeInactive = false };
            var securities = await _mediator.Send(query);

            Securities.Clear();
            foreach (var security in securities)
            {
                Securities.Add(new SecurityItemViewModel(security));
            }

            OnPropertyChanged(nameof(HasResults));
            OnPropertyChanged(nameof(ShowNoResults));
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
    private async Task SearchAsync()
    {
        if (string.IsNullOrWhiteSpace(SearchText))
        {
            await LoadSecuritiesAsync();
            return;
        }

        IsLoading = true;
        ClearError();

        try
        {
            var query = new SearchSecuritiesQuery { SearchTerm = SearchText };
            var securities = await _mediator.Send(query);

            Securities.Clear();
            foreach (var security in securities)
            {
                Securities.Add(new SecurityItemViewModel(security));
            }

            OnPropertyChanged(nameof(HasResults));
            OnPropertyChanged(nameof(ShowNoResults));
        }
        catch (Exception ex)
        {
            SetError($"Failed to search securities: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
            // Raised again after IsLoading turns false, because ShowNoResults reads IsLoading and
            // would still see loading if raised only inside the try block.
            OnPropertyChanged(nameof(ShowNoResults));
        }
    }

    [RelayCommand]
    private async Task ShowCreateModeAsync()
    {
        if (CreateSecurityExternalAsync != null)
        {
            // A null Id means the outside flow produced no security, and the list is left as it
            // is.
            var newId = await CreateSecurityExternalAsync();
            if (newId.HasValue)
            {
                await RefreshAndSelectAsync(newId.Value);
            }
            return;
        }

        IsCreateMode = true;

        // Short search text is taken as a likely ticker, so typing aapl prefills AAPL, while text
        // longer than ten characters leaves the symbol blank.
        if (!string.IsNullOrWhiteSpace(SearchText) && SearchText.Length <= 10)
        {
            NewSymbol = SearchText.ToUpperInvariant();
        }
    }

    [RelayCommand]
    private void Done()
    {
        // DialogResult starts false and only Done sets it, so callers can tell an accepted close
        // from any other.
        DialogResult = true;
        CloseAction?.Invoke();
    }

    [RelayCommand]
    private void CancelCreate()
    {
        IsCreateMode = false;
        NewSymbol = string.Empty;
        NewName = string.Empty;
        NewType = SecurityType.Equity;
        NewExchange = string.Empty;
        NewInitialPrice = null;
        // NewPriceText is computed from NewInitialPrice and gets no change notice of its own, so
        // it is raised here to clear the price box.
        OnPropertyChanged(nameof(NewPriceText));
    }

    [RelayCommand]
    private async Task CreateSecurityAsync()
    {
        if (!CanCreateSecurity())
        {
            SetError("Please enter both Symbol and Name to create a security.");
            return;
        }

        IsLoading = true;
        ClearError();

        try
        {
            // Symbol, name and exchange are trimmed, and a blank exchange is sent as null rather
            // than as an empty string.
            var command = new CreateSecurityCommand
            {
                Symbol = NewSymbol.Trim(),
                Name = NewName.Trim(),
                Type = NewType,
                Exchange = string.IsNullOrWhiteSpace(NewExchange) ? null : NewExchange.Trim(),
                InitialPrice = NewInitialPrice
            };

            var result = await _mediator.Send(command);

            var newSecurity = new SecurityItemViewModel(result);
            // The new item goes to the top and becomes the selection without a reload, so it shows
            // even when it would not match the current search.
            Securities.Insert(0, newSecurity);
            SelectedSecurity = newSecurity;

            IsCreateMode = false;
            // Clears the inputs for the next creation; on failure the catch skips this, so the
            // entered values stay for another try.
            CancelCreate();

            OnPropertyChanged(nameof(HasResults));
            OnPropertyChanged(nameof(ShowNoResults));
        }
        catch (Exception ex)
        {
            SetError($"Failed to create security: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
        }
    }

    public bool CanCreateSecurity()
    {
        return !string.IsNullOrWhiteSpace(NewSymbol) && !string.IsNullOrWhiteSpace(NewName);
    }

    /// <summary>
    /// Reloads the list and automatically selects the security with the given ID.
    /// </summary>
    public async Task RefreshAndSelectAsync(Guid securityId)
    {
        await LoadSecuritiesAsync();
        // When the reloaded list holds no entry with this Id, SelectedSecurity is left unchanged.
        var match = Securities.FirstOrDefault(s => s.Id == securityId);
        if (match != null)
            SelectedSecurity = match;
    }
}
