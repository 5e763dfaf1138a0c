/*
 * Backs a dialog that records a new investment transaction or edits an existing one, and sends
 * every read and write through MediatR. The constructor starts loading investment accounts and
 * active securities and keeps that task, so the edit path can await it before it fetches the
 * transaction and matches its account and security. Numbers are held as decimals, with text
 * wrappers for input. Each change raises notifications for the derived totals, and a change of
 * Action also updates the visibility flags. Changes to the selections, Action, Shares and
 * PricePerShare make SaveCommand re-check CanSave. Save validates, sends an update or a record
 * command depending on edit mode, and calls OnSaved only when that succeeds.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Accounts.Queries.GetAllAccounts;
using RenlaRa.Application.Investments.Commands.RecordInvestmentTransaction;
using RenlaRa.Application.Investments.Commands.UpdateInvestmentTransaction;
using RenlaRa.Application.Investments.Queries.GetAllSecurities;
using RenlaRa.Application.Investments.Queries.GetInvestmentTransactionById;
using RenlaRa.Desktop.Views.Investments;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Desktop.ViewModels.Investments;

public partial class InvestmentTransactionDialogViewModel : ViewModelBase
{
    private readonly IMediator _mediator;

    /// <summary>
    /// NotifyCanExecuteChangedFor makes SaveCommand re-run CanSave whenever this selection changes,
    /// which keeps the button state current.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    private AccountOptionViewModel? _selectedAccount;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    private SecurityOptionViewModel? _selectedSecurity;

    /// <summary>
    /// The constructor sets this to today, and saving turns it into a DateOnly.
    /// </summary>
    [ObservableProperty]
    private DateTime? _transactionDate;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    private InvestmentAction _action;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    private decimal _shares;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    private decimal _pricePerShare;

    /// <summary>
    /// Null means no commission was entered, which differs from zero: TotalAmount skips the
    /// adjustment and CommissionText shows an empty string.
    /// </summary>
    [ObservableProperty]
    private decimal? _commission;

    [ObservableProperty]
    private string _memo;

    /// <summary>
    /// Only ValidateAndSetError writes here; load and save failures go through SetError instead.
    /// </summary>
    [ObservableProperty]
    private string? _validationError;

    [ObservableProperty]
    private bool _isEditMode;

    /// <summary>
    /// Set only after the edit lookup finds the transaction; SaveTransactionAsync needs both this
    /// and IsEditMode before it sends an update instead of a new record.
    /// </summary>
    private Guid? _editingTransactionId;

    /// <summary>
    /// Becomes true only when LoadDataAsync finishes without an exception, so the edit path can
    /// retry a failed first load.
    /// </summary>
    private bool _dataLoaded;

    /// <summary>
    /// Holds the constructor's load, which cannot be awaited there, so the edit path can wait for
    /// the lists before matching selections.
    /// </summary>
    private Task? _loadDataTask;

    public InvestmentTransactionDialogViewModel(IMediator mediator)
    {
        _mediator = mediator;
        Accounts = [];
        Securities = [];
        _memo = string.Empty;
        TransactionDate = DateTime.Today;
        Action = InvestmentAction.Buy;

        // LoadDataAsync catches its own exceptions, so awaiting this task later does not throw
        // from the load.
        _loadDataTask = LoadDataAsync();
    }

    public ObservableCollection<AccountOptionViewModel> Accounts { get; }
    public ObservableCollection<SecurityOptionViewModel> Securities { get; }

    /// <summary>
    /// Zero shows as an empty box. Blank input sets zero; a negative or unparsable entry such as
    /// "-5" leaves Shares unchanged. The notification below still fires so the box re-reads the
    /// last valid value.
    /// </summary>
    public string SharesText
    {
        get => Shares == 0 ? string.Empty : Shares.ToString("G");
        set
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                Shares = 0;
            }
            else if (decimal.TryParse(value, out var parsed) && parsed >= 0)
            {
                Shares = parsed;
            }
            OnPropertyChanged(nameof(SharesText));
        }
    }

    public string PricePerShareText
    {
        // F2 shows two decimals while the stored value keeps every parsed digit, so 12.345
        // displays as 12.35.
        get => PricePerShare == 0 ? string.Empty : PricePerShare.ToString("F2");
        set
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                PricePerShare = 0;
            }
            else if (decimal.TryParse(value, out var parsed) && parsed >= 0)
            {
                PricePerShare = parsed;
            }
            OnPropertyChanged(nameof(PricePerShareText));
        }
    }

    public string CommissionText
    {
        // Blank input clears the commission to null rather than zero; invalid or negative text
        // keeps the old value.
        get => Commission?.ToString("F2") ?? string.Empty;
        set
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                Commission = null;
            }
            else if (decimal.TryParse(value, out var parsed) && parsed >= 0)
            {
                Commission = parsed;
            }
            OnPropertyChanged(nameof(CommissionText));
        }
    }

    public IReadOnlyList<InvestmentAction> AvailableActions { get; } =
        Enum.GetValues<InvestmentAction>();

    /// <summary>
    /// Worked example: 10 shares at 25.00 with a 5.00 commission gives 255.00 for Buy and 245.00
    /// for Sell.
    /// </summary>
    public decimal TotalAmount
    {
        get
        {
            var baseAmount = Shares * PricePerShare;
            // Commissions add to cost (buy) or reduce proceeds (other actions)
            if (Commission.HasValue)
            {
                baseAmount = Action == InvestmentAction.Buy
                    ? baseAmount + Commission.Value
                    : baseAmount - Commission.Value;
            }

            return baseAmount;
        }
    }

    public string TotalAmountDisplay
    {
        get
        {
            // Buy is shown as money going out with "-" and every other action with "+". N2 adds
            // group separators from the current culture, so 1234.5 becomes "$1,234.50" after the
            // sign.
            var sign = Action == InvestmentAction.Buy ? "-" : "+";
            return $"{sign}${TotalAmount:N2}";
        }
    }

    /// <summary>
    /// Dividends hide shares and price, while the commission shows only for Buy and Sell.
    /// </summary>
    public bool ShowShares => Action is not InvestmentAction.Dividend;

    public bool ShowPricePerShare => Action is not InvestmentAction.Dividend;

    public bool ShowCommission => Action is InvestmentAction.Buy or InvestmentAction.Sell;

    public Action? OnSaved { get; set; }
    public Action? OnCancelled { get; set; }

    /// <summary>
    /// This is not an observable property, so LoadTransactionForEditAsync raises its change
    /// notification itself.
    /// </summary>
    public string DialogTitle => IsEditMode ? "Edit Investment Transaction" : "New Investment Transaction";

    /// <summary>
    /// The derived properties have no notifications of their own, so these generated hooks raise
    /// them. A change of Action flips both the visibility flags and the sign of the commission in
    /// TotalAmount.
    /// </summary>
    partial void OnActionChanged(InvestmentAction value)
    {
        OnPropertyChanged(nameof(TotalAmount));
        OnPropertyChanged(nameof(TotalAmountDisplay));
        OnPropertyChanged(nameof(ShowShares));
        OnPropertyChanged(nameof(ShowPricePerShare));
        OnPropertyChanged(nameof(ShowCommission));
    }

    /// <summary>
    /// Raising SharesText here keeps the text box in step when Shares is set directly, as during
    /// edit loading.
    /// </summary>
    partial void OnSharesChanged(decimal value)
    {
        OnPropertyChanged(nameof(SharesText));
        OnPropertyChanged(nameof(TotalAmount));
        OnPropertyChanged(nameof(TotalAmountDisplay));
    }

    partial void OnPricePerShareChanged(decimal value)
    {
        OnPropertyChanged(nameof(PricePerShareText));
        OnPropertyChanged(nameof(TotalAmount));
        OnPropertyChanged(nameof(TotalAmountDisplay));
    }

    partial void OnCommissionChanged(decimal? value)
    {
        OnPropertyChanged(nameof(CommissionText));
        OnPropertyChanged(nameof(TotalAmount));
        OnPropertyChanged(nameof(TotalAmountDisplay));
    }

    /// <summary>
    /// If the transaction is missing or loading fails, the returned view model carries the error,
    /// IsEditMode stays false, and the form keeps its new-transaction defaults.
    /// </summary>
    public static async Task<InvestmentTransactionDialogViewModel> CreateForEditAsync(
        IMediator mediator,
        Guid transactionId)
    {
        var vm = new InvestmentTransactionDialogViewModel(mediator);

        // Load transaction after data is loaded
        await vm.LoadTransactionForEditAsync(transactionId);

        return vm;
    }

    private async Task LoadTransactionForEditAsync(Guid transactionId)
    {
        IsLoading = true;
        ClearError();

        try
        {
            // Wait for initial data load to complete first
            if (_loadDataTask != null)
            {
                await _loadDataTask;
            }

            // Ensure data is loaded
            if (!_dataLoaded)
            {
                // If the constructor's load failed, this makes one more attempt before trying to
                // match the account and security.
                await LoadDataAsync();
            }

            // Load transaction
            var query = new GetInvestmentTransactionByIdQuery { TransactionId = transactionId };
            var transaction = await _mediator.Send(query);

            if (transaction == null)
            {
                SetError("Transaction not found.");
                return;
            }

            // Store for update and switch to edit mode
            _editingTransactionId = transactionId;
            IsEditMode = true;
            OnPropertyChanged(nameof(DialogTitle));

            // Populate form
            TransactionDate = transaction.Date.ToDateTime(TimeOnly.MinValue);

            if (transaction.Action.HasValue)
            {
                // When the stored action is null, the form keeps the constructor's default of Buy.
                Action = transaction.Action.Value;
            }

            // Missing values become zero, and the text getters show zero as empty.
            Shares = transaction.Shares ?? 0m;
            PricePerShare = transaction.PricePerShare ?? 0m;
            Commission = transaction.Commission;
            Memo = transaction.Memo ?? string.Empty;

            // Select the items
            SelectedAccount = Accounts.FirstOrDefault(a => a.Id == transaction.AccountId);

            // If account not found in loaded list (e.g., due to filtering), add it
            if (SelectedAccount == null && transaction.AccountId != Guid.Empty)
            {
                // The account list keeps only investment types. A placeholder with the type
                // "Unknown" lets the transaction's own account still appear and be saved.
                var accountOption = new AccountOptionViewModel(
                    transaction.AccountId,
                    transaction.AccountName,
                    "Unknown");
                Accounts.Add(accountOption);
                SelectedAccount = accountOption;
            }

            if (transaction.SecurityId.HasValue)
            {
                // A security that is not in the active list leaves SelectedSecurity null, so
                // CanSave stays false until the user picks one.
                SelectedSecurity = Securities.FirstOrDefault(s => s.Id == transaction.SecurityId.Value);
            }

            // Notify calculated properties
            OnPropertyChanged(nameof(SharesText));
            OnPropertyChanged(nameof(PricePerShareText));
            OnPropertyChanged(nameof(CommissionText));
        }
        catch (Exception ex)
        {
            SetError($"Failed to load transaction: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Account types arrive as strings; TryParse turns a name that is not in the enum into false
    /// instead of an exception, and the match ignores case.
    /// </summary>
    private static bool IsInvestmentAccountType(string accountType)
    {
        // Accept only valid AccountType enum member names that are marked as investment accounts
        // Use TryParse to validate against the enum definition
        return Enum.TryParse<AccountType>(accountType, ignoreCase: true, out var parsedType)
               && parsedType.IsInvestmentAccount();
    }

    /// <summary>
    /// The generated command is LoadDataCommand, and it can reload the lists at any time.
    /// </summary>
    [RelayCommand]
    private async Task LoadDataAsync()
    {
        IsLoading = true;
        ClearError();

        try
        {
            // Load accounts (only investment type)
            var accountsQuery = new GetAllAccountsQuery(false, false);
            var accounts = await _mediator.Send(accountsQuery);

            // Both lists are cleared before they are filled, so a repeated load does not duplicate
            // entries.
            Accounts.Clear();
            foreach (var account in accounts.Where(a => IsInvestmentAccountType(a.AccountType)))
            {
                Accounts.Add(new AccountOptionViewModel(account.Id, account.Name, account.AccountType));
            }

            // Load securities
            var securitiesQuery = new GetAllSecuritiesQuery { IncludeInactive = false };
            var securities = await _mediator.Send(securitiesQuery);

            Securities.Clear();
            foreach (var security in securities)
            {
                Securities.Add(new SecurityOptionViewModel(security));
            }

            // Mark data as loaded
            _dataLoaded = true;
        }
        catch (Exception ex)
        {
            SetError($"Failed to load data: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Mirrors ValidateAndSetError but gives no message, because it drives the button state. A
    /// dividend needs only an account and a security, while a Sell with 10 shares at a price of 0
    /// returns false.
    /// </summary>
    public bool CanSave()
    {
        if (SelectedAccount == null)
        {
            return false;
        }

        if (SelectedSecurity == null)
        {
            return false;
        }

        if (Action != InvestmentAction.Dividend && Shares <= 0)
        {
            return false;
        }

        return Action == InvestmentAction.Dividend || PricePerShare > 0;
    }

    /// <summary>
    /// Only the first failing rule is reported, checked in the order account, security, shares,
    /// price.
    /// </summary>
    private bool ValidateAndSetError()
    {
        ValidationError = null;

        if (SelectedAccount == null)
        {
            ValidationError = "Please select an account.";
            return false;
        }

        if (SelectedSecurity == null)
        {
            ValidationError = "Please select a security.";
            return false;
        }

        if (Action != InvestmentAction.Dividend && Shares <= 0)
        {
            ValidationError = "Shares must be greater than zero.";
            return false;
        }

        if (Action != InvestmentAction.Dividend && PricePerShare <= 0)
        {
            ValidationError = "Price per share must be greater than zero.";
            return false;
        }

        return true;
    }

    private async Task<bool> SaveTransactionAsync()
    {
        // Validation runs before IsLoading changes, so a rejected form never toggles the busy
        // state.
        if (!ValidateAndSetError())
        {
            return false;
        }

        IsLoading = true;
        ClearError();

        try
        {
            if (IsEditMode && _editingTransactionId.HasValue)
            {
                // Update existing transaction
                var updateCommand = new UpdateInvestmentTransactionCommand
                {
                    TransactionId = _editingTransactionId.Value,
                    AccountId = SelectedAccount?.Id,
                    Date = DateOnly.FromDateTime(TransactionDate!.Value),
                    SecurityId = SelectedSecurity!.Id,
                    Action = Action,
                    Shares = Action == InvestmentAction.Dividend ? 0 : Shares,
                    PricePerShare = PricePerShare,
                    Commission = Commission,
                    Memo = string.IsNullOrWhiteSpace(Memo) ? null : Memo.Trim()
                };

                await _mediator.Send(updateCommand);
            }
            else
            {
                // Create new transaction
                var command = new RecordInvestmentTransactionCommand
                {
                    AccountId = SelectedAccount!.Id,
                    Date = DateOnly.FromDateTime(TransactionDate!.Value),
                    SecurityId = SelectedSecurity!.Id,
                    Action = Action,
                    Shares = Action == InvestmentAction.Dividend ? 0 : Shares,
                    PricePerShare = PricePerShare,
                    Commission = Commission,
                    Memo = string.IsNullOrWhiteSpace(Memo) ? null : Memo.Trim()
                };

                await _mediator.Send(command);
            }
            return true;
        }
        catch (Exception ex)
        {
            SetError($"Failed to save transaction: {ex.Message}");
            return false;
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// The generated async command reports that it cannot run while a save is still in progress,
    /// which stops a double click from sending twice.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanSave))]
    private async Task Save()
    {
        if (await SaveTransactionAsync())
        {
            // After a failure the callback is skipped, so the dialog stays open and shows the
            // error.
            OnSaved?.Invoke();
        }
    }

    [RelayCommand]
    private void Cancel()
    {
        OnCancelled?.Invoke();
    }

    [RelayCommand]
    private async Task ManageSecuritiesAsync()
    {
        // With no main window to own the modal dialog, the command does nothing.
        var owner = App.MainWindow;
        if (owner is null)
        {
            return;
        }

        var lookupVm = new SecurityLookupDialogViewModel(_mediator);
        var lookupDialog = new SecurityLookupDialog { DataContext = lookupVm };
        await lookupDialog.ShowDialog(owner);

        // The lookup dialog may have added or changed securities, so the list is reloaded before
        // the chosen one is matched.
        await RefreshSecuritiesAsync();

        // Auto-select the newly created/updated security
        if (lookupVm.SelectedSecurity is { } selectedSecurity)
        {
            // The lookup's choice is matched by Id against the refreshed active list; if it is not
            // there, the current selection stays.
            var newSecurity = Securities.FirstOrDefault(s => s.Id == selectedSecurity.Id);
            if (newSecurity is not null)
            {
                SelectedSecurity = newSecurity;
            }
        }
    }

    /// <summary>
    /// Unlike LoadDataAsync, this leaves IsLoading, ClearError and _dataLoaded untouched.
    /// </summary>
    private async Task RefreshSecuritiesAsync()
    {
        try
        {
            var securitiesQuery = new GetAllSecuritiesQuery { IncludeInactive = false };
            var securities = await _mediator.Send(securitiesQuery);

            // Store current selection
            var previousSelection = SelectedSecurity?.Id;

            Securities.Clear();
            foreach (var security in securities)
            {
                Securities.Add(new SecurityOptionViewModel(security));
            }

            // Try to restore selection
            if (previousSelection.HasValue)
            {
                // If the earlier security is no longer active, the selection becomes null.
                SelectedSecurity = Securities.FirstOrDefault(s => s.Id == previousSelection.Value);
            }
        }
        catch (Exception ex)
        {
            SetError($"Failed to refresh securities: {ex.Message}");
        }
    }
}
