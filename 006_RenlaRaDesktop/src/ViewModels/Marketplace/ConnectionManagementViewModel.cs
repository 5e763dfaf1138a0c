/*
 * Loads marketplace accounts through the mediator into Connections, one row view model per
 * account. Row commands then connect, disconnect or toggle credential entry for a single row. Each
 * command sends one mediator command and updates that row in place rather than reloading the list.
 * The owner is told about outcomes through two optional callbacks, OnClose and
 * OnConnectionChanged. Connections starts empty, so LoadAsync must run before any row exists to
 * act on.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Marketplace.Commands.ConnectMarketplaceAccount;
using RenlaRa.Application.Marketplace.Commands.DisconnectMarketplaceAccount;
using RenlaRa.Application.Marketplace.Queries.GetMarketplaceAccounts;

namespace RenlaRa.Desktop.ViewModels.Marketplace;

public partial class ConnectionManagementViewModel : ViewModelBase
{
    private readonly IMediator _mediator;

    public ObservableCollection<ConnectionItemViewModel> Connections { get; } = [];

    [ObservableProperty]
    private ConnectionItemViewModel? _selectedConnection;

    public ConnectionManagementViewModel(IMediator mediator)
    {
        _mediator = mediator;
    }

    /// <summary>
    /// Set by the host; both are null-checked when invoked, so leaving them unset is allowed.
    /// </summary>
    public Action? OnClose { get; set; }
    public Action? OnConnectionChanged { get; set; }

    /// <summary>
    /// The list is cleared and rebuilt only after the query returns. If the query throws, the old
    /// rows stay and only the error text is set. IsLoading is reset in finally on every path.
    /// </summary>
    public async Task LoadAsync()
    {
        IsLoading = true;
        ClearError();

        try
        {
            var accounts = await _mediator.Send(new GetMarketplaceAccountsQuery());

            Connections.Clear();
            foreach (var account in accounts)
            {
                Connections.Add(new ConnectionItemViewModel(account));
            }
        }
        catch (Exception ex)
        {
            SetError($"Failed to load marketplace connections: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// The generated ConnectCommand receives the row as its command parameter.
    /// </summary>
    [RelayCommand]
    private async Task ConnectAsync(ConnectionItemViewModel item)
    {
        // Blank or whitespace-only input is rejected before any call is made or the processing
        // flag is raised.
        if (string.IsNullOrWhiteSpace(item.CredentialInput))
        {
            item.StatusMessage = "Please enter your credentials.";
            return;
        }

        item.IsProcessing = true;
        item.StatusMessage = null;

        try
        {
            await _mediator.Send(new ConnectMarketplaceAccountCommand(
                item.AccountId,
                item.CredentialInput,
                item.RefreshTokenInput));

            // The status is set locally once the command succeeds rather than re-queried; this
            // also fires the row's flag refresh.
            item.SyncStatus = Domain.Marketplace.SyncStatus.Connected;
            item.StatusMessage = "Connected successfully.";
            // Clearing these fields removes the entered token from the bound fields and resets the
            // form for the next use.
            item.CredentialInput = string.Empty;
            item.RefreshTokenInput = null;
            item.ShowCredentialInput = false;

            OnConnectionChanged?.Invoke();
        }
        catch (NotSupportedException)
        {
            // The catches are ordered from specific to general. An unsupported platform gets a
            // fixed CSV hint, an InvalidOperationException message is shown as is, and any other
            // failure is prefixed with "Connection failed".
            item.StatusMessage = $"API connection is not available for {item.Platform}. Use CSV import.";
        }
        catch (InvalidOperationException ex)
        {
            item.StatusMessage = ex.Message;
        }
        catch (Exception ex)
        {
            item.StatusMessage = $"Connection failed: {ex.Message}";
        }
        finally
        {
            // Resetting in finally clears the busy state on success and on every caught failure
            // alike.
            item.IsProcessing = false;
        }
    }

    [RelayCommand]
    private async Task DisconnectAsync(ConnectionItemViewModel item)
    {
        var confirmed = await ShowConfirmationAsync(
            "Disconnect Marketplace",
            $"Are you sure you want to disconnect {item.AccountName}? Existing imported data will not be affected.",
            "Disconnect");

        // A declined confirmation returns before any row state changes or any command is sent.
        if (!confirmed) return;

        item.IsProcessing = true;
        item.StatusMessage = null;

        try
        {
            await _mediator.Send(new DisconnectMarketplaceAccountCommand(item.AccountId));

            item.SyncStatus = Domain.Marketplace.SyncStatus.NotConnected;
            item.StatusMessage = "Disconnected.";
            // The last sync time is cleared along with the status, so the row no longer shows a
            // sync for a disconnected account.
            item.LastSyncAt = null;

            OnConnectionChanged?.Invoke();
        }
        catch (Exception ex)
        {
            item.StatusMessage = $"Disconnect failed: {ex.Message}";
        }
        finally
        {
            item.IsProcessing = false;
        }
    }

    [RelayCommand]
    private void ToggleCredentialInput(ConnectionItemViewModel item)
    {
        item.ShowCredentialInput = !item.ShowCredentialInput;
        // Hiding the input discards any partly entered credentials, so reopening it starts blank.
        if (!item.ShowCredentialInput)
        {
            item.CredentialInput = string.Empty;
            item.RefreshTokenInput = null;
        }
    }

    [RelayCommand]
    private void Close()
    {
        OnClose?.Invoke();
    }
}
