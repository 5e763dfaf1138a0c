/*
 * Tracks the bank sync choice for the first-run wizard and the progress of a SimpleFIN connection.
 * The connect command only raises LaunchSimpleFINSetupRequested, and a handler must then call
 * OnSimpleFINConnected or OnSimpleFINSetupCancelled to end the connecting state. The connection id
 * reaches WizardState at once, while WantsBankSync is written only in SaveStateAsync.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace RenlaRa.Desktop.ViewModels.Setup;

/// <summary>
/// Bank sync setup step for the first-run wizard.
/// </summary>
public partial class BankSyncStepViewModel : ViewModelBase, IWizardStep
{
    private readonly WizardState _state;

    [ObservableProperty]
    private BankSyncOption _selectedOption;

    [ObservableProperty]
    private bool _isConnecting;

    [ObservableProperty]
    private bool _isConnected;

    [ObservableProperty]
    private int _connectedAccountsCount;

    [ObservableProperty]
    private string _connectionStatus = string.Empty;

    public event EventHandler? LaunchSimpleFINSetupRequested;

    public BankSyncStepViewModel(WizardState state)
    {
        _state = state;

        // Restores the connected look from earlier state, but the account count is not kept there,
        // so it stays 0.
        if (state.WantsBankSync && state.SimpleFINConnectionId.HasValue)
        {
            SelectedOption = BankSyncOption.SimpleFIN;
            IsConnected = true;
            ConnectionStatus = "SimpleFIN connected";
        }
    }

    [RelayCommand]
    private async Task ConnectWithSimpleFINAsync()
    {
        IsConnecting = true;
        ConnectionStatus = "Opening SimpleFIN setup...";
        LaunchSimpleFINSetupRequested?.Invoke(this, EventArgs.Empty);
    }

    public void OnSimpleFINConnected(Guid connectionId, int accountCount)
    {
        IsConnecting = false;
        IsConnected = true;
        ConnectedAccountsCount = accountCount;
        ConnectionStatus = $"Connected! {accountCount} account(s) linked.";
        SelectedOption = BankSyncOption.SimpleFIN;
        _state.SimpleFINConnectionId = connectionId;
    }

    public void OnSimpleFINSetupCancelled()
    {
        IsConnecting = false;
        ConnectionStatus = string.Empty;
    }

    public Task SaveStateAsync()
    {
        // Both are needed, so choosing SimpleFIN without completing a connection saves as no bank
        // sync.
        _state.WantsBankSync = SelectedOption == BankSyncOption.SimpleFIN && IsConnected;
        return Task.CompletedTask;
    }
}
