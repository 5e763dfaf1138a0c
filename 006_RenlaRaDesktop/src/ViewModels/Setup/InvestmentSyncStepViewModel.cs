/*
 * Drives the setup wizard step for optional investment syncing through SnapTrade. The connect
 * command only raises LaunchSnapTradeSetupRequested. Whoever handles that event must call
 * OnSnapTradeConnected or OnSnapTradeSetupCancelled to clear IsConnecting. The connection id goes
 * into the shared WizardState as soon as a connection succeeds, but the opt-in flag is written
 * only by SaveStateAsync.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace RenlaRa.Desktop.ViewModels.Setup;

public partial class InvestmentSyncStepViewModel : ViewModelBase, IWizardStep
{
    private readonly WizardState _state;

    [ObservableProperty]
    private bool _wantsInvestmentSync;

    [ObservableProperty]
    private bool _skipInvestmentTracking;

    [ObservableProperty]
    private bool _isConnecting;

    [ObservableProperty]
    private bool _isConnected;

    [ObservableProperty]
    private int _connectedAccountsCount;

    [ObservableProperty]
    private string _connectionStatus = string.Empty;

    public event EventHandler? LaunchSnapTradeSetupRequested;

    public InvestmentSyncStepViewModel(WizardState state)
    {
        _state = state;

        // A connection is shown as restored only when both the saved opt-in and a connection id
        // exist; otherwise the step starts unconnected.
        if (state.WantsInvestmentSync)
        {
            if (state.SnapTradeConnectionId.HasValue)
            {
                WantsInvestmentSync = true;
                IsConnected = true;
                ConnectionStatus = "SnapTrade connected";
            }
        }
    }

    [RelayCommand]
    private async Task ConnectWithSnapTradeAsync()
    {
        IsConnecting = true;
        ConnectionStatus = "Opening SnapTrade setup...";
        LaunchSnapTradeSetupRequested?.Invoke(this, EventArgs.Empty);
    }

    public void OnSnapTradeConnected(Guid connectionId, int accountCount)
    {
        IsConnecting = false;
        IsConnected = true;
        ConnectedAccountsCount = accountCount;
        ConnectionStatus = $"Connected! {accountCount} investment account(s) linked.";
        WantsInvestmentSync = true;
        _state.SnapTradeConnectionId = connectionId;
    }

    public void OnSnapTradeSetupCancelled()
    {
        IsConnecting = false;
        ConnectionStatus = string.Empty;
    }

    public Task SaveStateAsync()
    {
        // Opting in without finishing a connection saves false: WantsInvestmentSync true with
        // IsConnected false stores false.
        _state.WantsInvestmentSync = WantsInvestmentSync && IsConnected;
        return Task.CompletedTask;
    }

    /// <summary>
    /// These two handlers keep sync and skip mutually exclusive. Setting one true clears the other,
    /// whose handler then sees false and stops, so they cannot loop.
    /// </summary>
    partial void OnWantsInvestmentSyncChanged(bool value)
    {
        if (value)
        {
            SkipInvestmentTracking = false;
        }
    }

    partial void OnSkipInvestmentTrackingChanged(bool value)
    {
        if (value)
        {
            WantsInvestmentSync = false;
        }
    }
}
