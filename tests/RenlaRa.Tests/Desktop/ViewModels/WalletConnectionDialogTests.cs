/*
 * Checks that the wallet dialog treats a sync failure after the wallet was saved as a connected
 * result with a warning. The dialog closes with a true result, sets no error, and sets its sync
 * status to a message that includes the exception text. SyncThrows implements IMediator as a
 * DispatchProxy and chooses its reply from the first argument of each call.
 */
using System.Reflection;
using MediatR;
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Application.Investments.Commands.AddWalletConnection;
using RenlaRa.Application.Investments.Commands.SyncWalletHoldings;
using RenlaRa.Desktop.ViewModels.Investments;
using Xunit;

namespace RenlaRa.Tests.Desktop.ViewModels;

/// <summary>
/// The dialog that connects a crypto wallet to an investment account and syncs it once.
/// </summary>
public class WalletConnectionDialogTests
{
    [Fact]
    public async Task A_sync_that_throws_after_the_wallet_is_saved_still_reports_the_wallet_connected()
    {
        var vm = new WalletConnectionDialogViewModel(SyncThrows.Create())
        {
            SelectedAccount = new AccountOptionViewModel(Guid.NewGuid(), "Crypto", "CryptoWallet"),
            Address = "0x52908400098527886E0F7030069857D2E4169EE7"
        };
        string? status = null;
        // Keeps the latest SyncStatus value announced through PropertyChanged.
        vm.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(vm.SyncStatus)) status = vm.SyncStatus; };

        await vm.ConnectCommand.ExecuteAsync(null);

        Assert.True(vm.DialogResult);
        Assert.False(vm.HasError, vm.ErrorMessage);
        // The expected status is a fixed prefix followed by the exception's message.
        Assert.Equal("Wallet connected but sync failed: network is unreachable", status);
    }

    /// <summary>Saves the wallet, then throws on its sync as a network error would.</summary>
    public class SyncThrows : DispatchProxy
    {
        public static IMediator Create() => Create<IMediator, SyncThrows>();

        /// <summary>
        /// Adding a connection returns a new id. Syncing returns a faulted task carrying an
        /// HttpRequestException. Any other call gets an empty account summary list.
        /// </summary>
        protected override object? Invoke(MethodInfo? method, object?[]? args) => args?[0] switch
        {
            AddWalletConnectionCommand => Task.FromResult(Guid.NewGuid()),
            SyncWalletHoldingsCommand => Task.FromException<SyncWalletHoldingsResult>(new HttpRequestException("network is unreachable")),
            _ => Task.FromResult<IReadOnlyList<AccountSummaryDto>>([])
        };
    }
}
