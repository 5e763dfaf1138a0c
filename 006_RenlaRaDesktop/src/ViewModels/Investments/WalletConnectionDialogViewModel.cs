/*
 * Backs a dialog that links a blockchain wallet address to an investment account. The constructor
 * fills the chain list with every BlockchainNetwork value and starts loading accounts without
 * waiting. Connect first validates the inputs, then sends the add-wallet command through the
 * mediator. It then sends a sync command for the returned wallet id and shows the outcome in
 * SyncStatus. It ends by setting DialogResult and invoking CloseAction, if one is assigned.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Investments.Commands.AddWalletConnection;
using RenlaRa.Application.Investments.Commands.SyncWalletHoldings;
using RenlaRa.Application.Investments.Interfaces;
using RenlaRa.Domain.Investments;
using RenlaRa.Domain.Accounts;
using RenlaRa.Application.Accounts.Queries.GetAllAccounts;

namespace RenlaRa.Desktop.ViewModels.Investments;

public partial class WalletConnectionDialogViewModel : ViewModelBase
{
    private readonly IMediator _mediator;
    /// <summary>
    /// Optional; when null, or when it has no provider for the chosen chain, addresses are accepted
    /// without a format check.
    /// </summary>
    private readonly IWalletBalanceProviderFactory? _providerFactory;

    /// <summary>
    /// Label and SelectedChain also refresh ConnectCommand's enabled state, although CanConnect
    /// reads only Address and SelectedAccount.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ConnectCommand))]
    private string _label = string.Empty;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ConnectCommand))]
    private BlockchainNetwork _selectedChain;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ConnectCommand))]
    private string _address = string.Empty;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ConnectCommand))]
    private AccountOptionViewModel? _selectedAccount;

    /// <summary>
    /// Holds input problems, kept apart from the general error set through SetError.
    /// </summary>
    [ObservableProperty]
    private string? _validationError;

    [ObservableProperty]
    private bool _isSyncing;

    [ObservableProperty]
    private string? _syncStatus;

    /// <summary>
    /// Becomes true once the wallet is stored, even when the following sync fails.
    /// </summary>
    public bool DialogResult { get; private set; }
    public Action? CloseAction { get; set; }

    /// <summary>
    /// Gets the chain-specific address placeholder for the selected blockchain.
    /// </summary>
    public string AddressPlaceholder => SelectedChain switch
    {
        BlockchainNetwork.Ethereum => "0x...",
        BlockchainNetwork.Bitcoin => "bc1... or 1... or 3...",
        BlockchainNetwork.Solana => "Base58 address...",
        BlockchainNetwork.Ripple => "r...",
        BlockchainNetwork.Stellar => "G...",
        BlockchainNetwork.Dash => "X...",
        BlockchainNetwork.BnbSmartChain => "0x...",
        BlockchainNetwork.Polygon => "0x...",
        BlockchainNetwork.Arbitrum => "0x...",
        BlockchainNetwork.Cardano => "addr1...",
        BlockchainNetwork.Optimism => "0x...",
        BlockchainNetwork.ZkSync => "0x...",
        BlockchainNetwork.Linea => "0x...",
        BlockchainNetwork.Scroll => "0x...",
        BlockchainNetwork.Mantle => "0x...",
        BlockchainNetwork.Blast => "0x...",
        BlockchainNetwork.Fantom => "0x...",
        BlockchainNetwork.Celo => "0x...",
        BlockchainNetwork.Cronos => "0x...",
        _ => "Wallet address..."
    };

    /// <summary>
    /// The parse ignores case, and strings that match no AccountType return false, so those
    /// accounts never reach the list.
    /// </summary>
    private static bool IsInvestmentAccountType(string accountType)
    {
        return Enum.TryParse<AccountType>(accountType, true, out var type) && type.IsInvestmentAccount();
    }

    public ObservableCollection<AccountOptionViewModel> Accounts { get; } = [];
    public ObservableCollection<BlockchainNetwork> AvailableChains { get; } = [];

    public WalletConnectionDialogViewModel(IMediator mediator, IWalletBalanceProviderFactory? providerFactory = null)
    {
        _mediator = mediator;
        _providerFactory = providerFactory;

        foreach (var chain in Enum.GetValues<BlockchainNetwork>())
        {
            AvailableChains.Add(chain);
        }

        // Not awaited, so the constructor returns before the accounts arrive; LoadDataAsync
        // catches its own exceptions and reports them through SetError.
        _ = LoadDataAsync();
    }

    [RelayCommand]
    private async Task LoadDataAsync()
    {
        IsLoading = true;
        ClearError();

        try
        {
            var accountsResponse = await _mediator.Send(new GetAllAccountsQuery(false, false));
            // Clearing first lets LoadDataCommand run again without adding the same accounts
            // twice.
            Accounts.Clear();
            foreach (var acc in accountsResponse.Where(a => IsInvestmentAccountType(a.AccountType)))
                Accounts.Add(new AccountOptionViewModel(acc.Id, acc.Name, acc.AccountType));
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
    /// A quick check that only enables the button; the address format is checked when the command
    /// runs.
    /// </summary>
    public bool CanConnect()
    {
        if (string.IsNullOrWhiteSpace(Address)) return false;
        if (SelectedAccount == null) return false;
        return true;
    }

    /// <summary>
    /// Checks the account, then whether an address is present, then its format, and reports only
    /// the first problem found.
    /// </summary>
    private bool ValidateAndSetError()
    {
        ValidationError = null;

        if (SelectedAccount == null)
        {
            ValidationError = "Please select an account.";
            return false;
        }

        if (string.IsNullOrWhiteSpace(Address))
        {
            ValidationError = "Please enter a wallet address.";
            return false;
        }

        // Validate address format using the provider factory
        if (_providerFactory != null && _providerFactory.IsProviderAvailable(SelectedChain))
        {
            var provider = _providerFactory.GetProvider(SelectedChain);
            // The trimmed address is validated, which matches the value later sent in the command.
            if (!provider.ValidateAddress(Address.Trim()))
            {
                ValidationError = $"Invalid {SelectedChain} address format.";
                return false;
            }
        }

        return true;
    }

    [RelayCommand(CanExecute = nameof(CanConnect))]
    private async Task ConnectAsync()
    {
        if (!ValidateAndSetError()) return;

        IsLoading = true;
        ClearError();
        ValidationError = null;

        try
        {
            var command = new AddWalletConnectionCommand
            {
                Address = Address.Trim(),
                Chain = (int)SelectedChain,
                Label = string.IsNullOrWhiteSpace(Label) ? $"{SelectedChain} Wallet" : Label.Trim(),
                AccountId = SelectedAccount!.Id
            };

            // If this send throws, control goes to the outer catch, and DialogResult keeps its
            // earlier value.
            var walletId = await _mediator.Send(command);

            // Trigger immediate sync after wallet creation
            IsSyncing = true;
            SyncStatus = "Syncing wallet balances...";
            
            // A thrown sync is reported like a failed one, since the wallet is already stored.
            SyncWalletHoldingsResult syncResult;
            try
            {
                syncResult = await _mediator.Send(new SyncWalletHoldingsCommand(walletId));
            }
            catch (Exception ex)
            {
                // Turns the exception into a failed result, so the status line reports it in the
                // same way as a sync that returned failure.
                syncResult = SyncWalletHoldingsResult.Failed(ex.Message);
            }
            
            if (syncResult.Success)
            {
                SyncStatus = $"Found {syncResult.TokensFound} tokens. Created {syncResult.HoldingsCreated} holdings, updated {syncResult.HoldingsUpdated}.";
            }
            else
            {
                SyncStatus = $"Wallet connected but sync failed: {syncResult.ErrorMessage}";
            }

            DialogResult = true;
            
            // Auto-close after sync (with small delay to show status)
            await Task.Delay(1500);
            CloseAction?.Invoke();
        }
        catch (Exception ex)
        {
            SetError($"Failed to connect wallet: {ex.Message}");
        }
        finally
        {
            // Runs on both success and failure, so the busy flags are always cleared, even after
            // the dialog has closed.
            IsLoading = false;
            IsSyncing = false;
        }
    }

    [RelayCommand]
    private void Cancel()
    {
        // The dialog closes only if the host has assigned CloseAction; otherwise Cancel just
        // records false.
        DialogResult = false;
        CloseAction?.Invoke();
    }

    partial void OnSelectedChainChanged(BlockchainNetwork value)
    {
        // AddressPlaceholder is computed from SelectedChain and has no backing field, so bindings
        // refresh only when notified here.
        OnPropertyChanged(nameof(AddressPlaceholder));
    }
}
