/*
 * Backs the dialog that adds a new investment holding or edits an existing one. The constructor
 * starts loading investment accounts and active securities, and CreateForEditAsync waits for that
 * load before it fetches the holding and fills the fields from it. Shares and price are typed as
 * text that is parsed into decimals, and every change re-raises the cost basis and re-checks
 * whether Save may run. Save validates, sends a create or update command through the mediator, and
 * only on success sets DialogResult and calls CloseAction. Managing securities opens a lookup
 * dialog, then reloads the list and restores or replaces the selection.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Domain.Accounts;
using RenlaRa.Application.Accounts.Queries.GetAllAccounts;
using RenlaRa.Application.Investments.Commands.CreateHolding;
using RenlaRa.Application.Investments.Commands.UpdateHolding;
using RenlaRa.Application.Investments.DTOs;
using RenlaRa.Application.Investments.Queries.GetAllSecurities;
using RenlaRa.Application.Investments.Queries.GetHoldingById;
using RenlaRa.Desktop.Views.Investments;
using MediatR;

namespace RenlaRa.Desktop.ViewModels.Investments;
/// <summary>
/// ViewModel for the Add/Edit Holding dialog.
/// </summary>
public partial class HoldingDialogViewModel : ViewModelBase {
    private readonly IMediator _mediator;
    /// <summary>
    /// Changing the account, security, shares or price makes SaveCommand ask CanSave again, so the
    /// button tracks the inputs.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    private AccountOptionViewModel? _selectedAccount;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    private SecurityOptionViewModel? _selectedSecurity;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    private decimal _shares;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    private decimal _pricePerShare;

    /// <summary>
    /// Only the create command carries this date.
    /// </summary>
    [ObservableProperty]
    private DateTime? _purchaseDate = DateTime.Today;

    /// <summary>
    /// Filled by ValidateAndSetError; load and save failures go through SetError instead.
    /// </summary>
    [ObservableProperty]
    private string? _validationError;

    [ObservableProperty]
    private bool _isEditMode;
    /// <summary>
    /// Set only once a holding has loaded, together with IsEditMode; saving sends an update only
    /// when both are set.
    /// </summary>
    private Guid? _editingHoldingId;

    /// <summary>
    /// True for new holdings; in edit mode it is copied from the holding and decides whether
    /// account and security can change and whether the update sends their ids.
    /// </summary>
    [ObservableProperty]
    private bool _isManualHolding = true;
    /// <summary>
    /// Set only when LoadDataAsync finishes without an exception, so the edit path knows whether it
    /// must load again.
    /// </summary>
    private bool _dataLoaded;
    /// <summary>
    /// The user's exact text, echoed back while it still parses to the current value, so typing
    /// "007" is not rewritten to "7".
    /// </summary>
    private string? _sharesText;
    private string? _pricePerShareText;
    /// <summary>
    /// Shares as text for TextBox binding (avoids NumericUpDown value culture issues).
    /// </summary>
    public string SharesText {
        get {
            // Zero shows as an empty box rather than "0", unless the user typed it. On read-back,
            // empty text maps to 0 again, so the two directions agree.
            if (_sharesText is not null && decimal.TryParse(_sharesText, out var typed) && typed == Shares) {
                return _sharesText;
            }

            if (Shares == 0) {
                return string.Empty;
            }

            return Shares.ToString("G");
        }
        set {
            // Blank means zero. Text that does not parse, or is negative such as "-3", changes
            // nothing, and the notification below makes the box show the last valid value again.
            if (string.IsNullOrWhiteSpace(value)) {
                _sharesText = null;
                Shares = 0;
            }
            else if (decimal.TryParse(value, out var result) && result >= 0) {
                _sharesText = value;
                Shares = result;
            }

            // Raised on every set, even a rejected one, so the binding reads the getter again.
            OnPropertyChanged("SharesText");
        }
    }

    /// <summary>
    /// Price per share as text for TextBox binding (avoids NumericUpDown value culture issues).
    /// </summary>
    public string PricePerShareText {
        get {
            // Same echo rules as SharesText.
            if (_pricePerShareText is not null && decimal.TryParse(_pricePerShareText, out var typed) && typed == PricePerShare) {
                return _pricePerShareText;
            }

            if (PricePerShare == 0) {
                return string.Empty;
            }

            return PricePerShare.ToString("G");
        }
        set {
            // A price of zero is accepted; only negative input is rejected.
            if (string.IsNullOrWhiteSpace(value)) {
                _pricePerShareText = null;
                PricePerShare = 0;
            }
            else if (decimal.TryParse(value, out var result) && result >= 0) {
                _pricePerShareText = value;
                PricePerShare = result;
            }

            OnPropertyChanged("PricePerShareText");
        }
    }
    /// <summary>
    /// The load started by the constructor; the edit path awaits it so the lists are filled before
    /// the holding's ids are looked up.
    /// </summary>
    private Task? _loadDataTask;

    public ObservableCollection<AccountOptionViewModel> Accounts { get; } = [];
    public ObservableCollection<SecurityOptionViewModel> Securities { get; } = [];

    /// <summary>
    /// For example, 10 shares at 12.50 give 125.00, shown as "$125.00"; N2 adds the current
    /// culture's group separators, as in "$1,234.50".
    /// </summary>
    public decimal CostBasis => Shares * PricePerShare;
    public string TotalCostBasisDisplay => $"${CostBasis:N2}";

    /// <summary>
    /// True only after a successful save; Cancel and closing without saving leave it false.
    /// </summary>
    public bool DialogResult { get; private set; }
    public Action? CloseAction { get; set; }

    public string DialogTitle => IsEditMode ? "Edit Holding" : "Add Holding";
    /// <summary>
    /// New holdings can always pick an account and security; an edited holding can only when it is
    /// manual.
    /// </summary>
    public bool CanChangeAccountSecurity => !IsEditMode || IsManualHolding;

    public HoldingDialogViewModel(IMediator mediator) {
        _mediator = mediator;
        // LoadDataAsync runs up to its first await here and the rest continues later, so the lists
        // may still be empty when the constructor returns.
        _loadDataTask = LoadDataAsync();
    }

    /// <summary>
    /// Creates a dialog VM that starts by loading an existing holding.
    /// </summary>
    public static async Task<HoldingDialogViewModel> CreateForEditAsync(IMediator mediator, Guid holdingId) {
        var vm = new HoldingDialogViewModel(mediator);
        // Fields are filled before the view model is returned; failures are shown through SetError
        // rather than thrown.
        await vm.LoadHoldingForEditAsync(holdingId);
        return vm;
    }

    private async Task LoadHoldingForEditAsync(Guid holdingId) {
        IsLoading = true;
        ClearError();
        try {
            if (_loadDataTask is not null) {
                await _loadDataTask;
            }

            // Tries once more if the first load failed, since the lookups below need the lists.
            if (!_dataLoaded) {
                await LoadDataAsync();
            }

            var query = new GetHoldingByIdQuery { HoldingId = holdingId };
            var holding = await _mediator.Send(query);

            if (holding == null) {
                // The dialog stays in add mode because neither IsEditMode nor the editing id has
                // been set.
                SetError("Holding not found.");
                return;
            }

            _editingHoldingId = holdingId;
            IsEditMode = true;
            IsManualHolding = holding.IsManual;
            // These computed properties have no change attributes, so they are raised by hand
            // after the mode flags change.
            OnPropertyChanged(nameof(DialogTitle));
            OnPropertyChanged(nameof(CanChangeAccountSecurity));

            Shares = holding.Shares;
            // Average cost per share: a cost basis of 250 over 20 shares gives 12.5. Zero shares
            // gives 0 instead of dividing by zero.
            PricePerShare = holding.Shares > 0
                ? holding.CostBasis / holding.Shares
                : 0;
            PurchaseDate = holding.FirstPurchaseDate;
            SelectedAccount = Accounts.FirstOrDefault(a => a.Id == holding.AccountId);
            // Guid.Empty means the holding has no account, so no placeholder option is made.
            if (SelectedAccount == null && holding.AccountId != Guid.Empty) {
                // If the account list lacks the holding's account, fall back to a synthetic option
                // so edit flows still work.
                var fallbackAccount = new AccountOptionViewModel(holding.AccountId, holding.AccountName, "Unknown");
                Accounts.Add(fallbackAccount);
                SelectedAccount = fallbackAccount;
            }
            // Stays null when the security is not in the active list. Where the security can be
            // changed, that keeps Save disabled until the user picks one.
            SelectedSecurity = Securities.FirstOrDefault(s => s.Id == holding.SecurityId);
            // Raised again because the generated setters stay silent when the new value equals the
            // old one, such as a holding with 0 shares.
            OnPropertyChanged(nameof(SharesText));
            OnPropertyChanged(nameof(PricePerShareText));
            OnPropertyChanged(nameof(CostBasis));
            OnPropertyChanged(nameof(TotalCostBasisDisplay));
        }
        catch (Exception ex) {
            SetError($"Failed to load holding: {ex.Message}");
        }
        finally {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Also exposed as LoadDataCommand. Closed and archived accounts and inactive securities are
    /// left out, and each list is cleared before it is filled so a reload does not duplicate
    /// entries.
    /// </summary>
    [RelayCommand]
    private async Task LoadDataAsync() {
        IsLoading = true;
        ClearError();

        try {
            var accountsQuery = new GetAllAccountsQuery(IncludeClosed: false, IncludeArchived: false);
            var accounts = await _mediator.Send(accountsQuery);

            Accounts.Clear();
            // Accounts whose type string does not parse to an investment type are dropped.
            foreach (var account in accounts.Where(a => IsInvestmentAccountType(a.AccountType))) {
                Accounts.Add(new AccountOptionViewModel(account.Id, account.Name, account.AccountType));
            }

            var securitiesQuery = new GetAllSecuritiesQuery { IncludeInactive = false };
            var securities = await _mediator.Send(securitiesQuery);

            Securities.Clear();
            foreach (var security in securities) {
                Securities.Add(new SecurityOptionViewModel(security));
            }

            _dataLoaded = true;
        }
        catch (Exception ex) {
            SetError($"Failed to load data: {ex.Message}");
        }
        finally {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Checks the same conditions, in the same order, as ValidateAndSetError; the two must be
    /// changed together. A missing security is allowed when it cannot be changed, because the
    /// update then sends no security id.
    /// </summary>
    public bool CanSave() {

        if (SelectedAccount == null) {
            return false;
        }

        if (SelectedSecurity == null && CanChangeAccountSecurity) {
            return false;
        }

        if (Shares <= 0) {
            return false;
        }

        if (PricePerShare < 0) {
            return false;
        }

        return true;
    }

    private bool ValidateAndSetError() {

        // Cleared first so an error from an earlier attempt does not stay on screen after the
        // input has been corrected.
        ValidationError = null;

        if (SelectedAccount == null) {
            ValidationError = "Please select an account.";
            return false;
        }

        if (SelectedSecurity == null && CanChangeAccountSecurity) {
            ValidationError = "Please select a security.";
            return false;
        }

        if (Shares <= 0) {
            ValidationError = "Shares must be greater than zero.";
            return false;
        }

        if (PricePerShare < 0) {
            ValidationError = "Price per share cannot be negative.";
            return false;
        }

        return true;
    }

    private async Task<bool> SaveHoldingAsync() {
        // Validation runs again here so the user sees why a save was refused; returning false
        // keeps the dialog open.
        if (!ValidateAndSetError()) {
            return false;
        }

        IsLoading = true;
        ClearError();

        try {
            // Non-manual holdings send null account and security ids. The cost basis is always
            // recomputed as shares times price.
            if (IsEditMode && _editingHoldingId is { } holdingId) {
                var updateCommand = new UpdateHoldingCommand {
                    HoldingId = holdingId,
                    AccountId = IsManualHolding ? SelectedAccount?.Id : null,
                    SecurityId = IsManualHolding ? SelectedSecurity?.Id : null,
                    Shares = Shares,
                    CostBasis = CostBasis
                };

                await _mediator.Send(updateCommand);
            } else {
                // Validation rejects a null account and, in add mode, a null security, so both are
                // set here.
                var command = new CreateHoldingCommand {
                    AccountId = SelectedAccount!.Id,
                    SecurityId = SelectedSecurity!.Id,
                    Shares = Shares,
                    CostBasis = CostBasis,
                    PurchaseDate = PurchaseDate
                };

                await _mediator.Send(command);
            }
            return true;
        }
        catch (Exception ex) {
            SetError($"Failed to save holding: {ex.Message}");
            return false;
        }
        finally {
            IsLoading = false;
        }
    }

    [RelayCommand(CanExecute = nameof(CanSave))]
    private async Task Save() {
        // The dialog closes only on success; a failed save leaves the error showing.
        if (await SaveHoldingAsync()) {
            DialogResult = true;
            CloseAction?.Invoke();
        }
    }

    [RelayCommand]
    private void Cancel() {
        DialogResult = false;
        CloseAction?.Invoke();
    }

    [RelayCommand]
    private async Task ManageSecuritiesAsync() {
        // Pop the lookup dialog so the user can search the catalog, or spawn the editor for new ones.
        var parent = App.MainWindow;
        // Without a main window there is no owner for the modal, so nothing happens.
        if (parent is null) {
            return;
        }

        var lookupVm = new SecurityLookupDialogViewModel(_mediator) {
            CreateSecurityExternalAsync = OpenSecurityEditorWindowAsync
        };

        var window = new SecurityLookupDialog {
            DataContext = lookupVm
        };

        await window.ShowDialog(parent);

        // Reloaded however the lookup was closed, so securities created in it appear in the list.
        await RefreshSecuritiesAsync();

        if (lookupVm.SelectedSecurity is not null) {
            // If the pick is not among the active securities, the selection becomes null.
            SelectedSecurity = Securities.FirstOrDefault(s => s.Id == lookupVm.SelectedSecurity.Id);
        }
    }

    private async Task<Guid?> OpenSecurityEditorWindowAsync() {
        var parent = App.MainWindow;
        if (parent is null) {
            return null;
        }

        var vm = new SecurityEditorViewModel(_mediator);
        var window = new SecurityEditorDialog {
            DataContext = vm
        };

        await window.ShowDialog(parent);
        // Returns the new id only when the editor reports success; otherwise null.
        return vm.DialogResult ? vm.CreatedSecurityId : null;
    }

    private async Task RefreshSecuritiesAsync() {
        try {
            var securitiesQuery = new GetAllSecuritiesQuery { IncludeInactive = false };
            var securities = await _mediator.Send(securitiesQuery);

            // Remembered by id because the rebuilt list holds new option objects.
            var previousSelection = SelectedSecurity?.Id;

            Securities.Clear();
            foreach (var security in securities) {
                Securities.Add(new SecurityOptionViewModel(security));
            }

            if (previousSelection.HasValue) {
                // Becomes null if the selected security is no longer active.
                SelectedSecurity = Securities.FirstOrDefault(s => s.Id == previousSelection.Value);
            }
        }
        catch (Exception ex) {
            SetError($"Failed to refresh securities: {ex.Message}");
        }
    }

    /// <summary>
    /// The account type string is parsed case-insensitively; any type that does not parse counts as
    /// not an investment account.
    /// </summary>
    private static bool IsInvestmentAccountType(string accountType) =>
        Enum.TryParse<AccountType>(accountType, ignoreCase: true, out var accountTypeValue)
        && accountTypeValue.IsInvestmentAccount();

    /// <summary>
    /// Keeps the text box, the cost basis and its display in step whenever Shares changes, whether
    /// it is typed or loaded.
    /// </summary>
    partial void OnSharesChanged(decimal value) {
        OnPropertyChanged(nameof(SharesText));
        OnPropertyChanged(nameof(CostBasis));
        OnPropertyChanged(nameof(TotalCostBasisDisplay));
    }

    /// <summary>
    /// Keeps the price text, cost basis and display in step when PricePerShare changes.
    /// </summary>
    partial void OnPricePerShareChanged(decimal value) {
        OnPropertyChanged(nameof(PricePerShareText));
        OnPropertyChanged(nameof(CostBasis));
        OnPropertyChanged(nameof(TotalCostBasisDisplay));
    }
}
