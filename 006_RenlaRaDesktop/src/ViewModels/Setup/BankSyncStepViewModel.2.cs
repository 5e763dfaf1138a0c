using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace RenlaRa.Desktop.ViewModels.Setup;

/// <summary>
/// Setup step for bank sync options and SimpleFIN Bridge connection.
/// </summary>
public partial class BankSyncStepViewModel : SetupStepViewModel
{
    /// <summary>
    /// Connects to SimpleFIN Bridge using the provided token.
    /// </summary>
    [RelayCommand]
    private async Task ConnectWithSimpleFINAsync()
    {
        // Guard stops a second connect while one is running and ignores the command unless
        // SimpleFIN is selected.
        if (SelectedOption != BankSyncOption.SimpleFIN || IsConnecting)
            return;

        IsConnecting = true;
        // Clears the previous error so a retry does not keep showing a stale message.
        ConnectionError = null;

        try
        {
            var result = await _simpleFINClient.ConnectAsync(SetupToken);

            if (result.IsSuccess)
            {
                IsConnected = true;
                // With no data returned the count shows 0, e.g. "Connected — 0 accounts found".
                ConnectionStatus = $"Connected — {result.Data?.AccountCount ?? 0} accounts found";
                IsConnecting = false;
                return;
            }

            // Falls back to a generic message when the result carries no error.
            ConnectionError = result.Error?.Message ?? "Connection failed";
            ConnectionStatus = ConnectionError;
            IsConnected = false;
        }
        catch (Exception ex)
        {
            ConnectionError = ex.Message;
            ConnectionStatus = ex.Message;
            IsConnected = false;
        }
        finally
        {
            // Runs on success, failure and exception alike, so the connect button is always
            // re-enabled.
            IsConnecting = false;
        }
    }

    [ObservableProperty]
    private bool _isConnecting;

    [ObservableProperty]
    private string? _connectionStatus;

    [ObservableProperty]
    private bool _isConnected;

    [ObservableProperty]
    private BankSyncOption _selectedOption;
}

/// <summary>
/// Bank sync connection options.
/// </summary>
public enum BankSyncOption
{
    SimpleFIN,
    Plaid,
    ManualOnly
}
