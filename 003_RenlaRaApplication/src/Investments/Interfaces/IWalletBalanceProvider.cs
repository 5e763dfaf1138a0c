using RenlaRa.Application.Investments.Records;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Application.Investments.Interfaces;

/// <summary>
/// Interface for fetching native coin balances from a blockchain.
/// Each implementation handles a specific blockchain network.
/// </summary>
public interface IWalletBalanceProvider
{
    /// <summary>
    /// The blockchain network this provider serves.
    /// </summary>
    BlockchainNetwork Network { get; }

    /// <summary>
    /// Gets the native coin balance (SOL, ETH, BTC) for a wallet address.
    /// </summary>
    /// <param name="address">The blockchain wallet address.</param>
    /// <param name="ct">Cancellation token.</param>
    Task<WalletSyncResult> GetBalancesAsync(string address, CancellationToken ct = default);

    /// <summary>
    /// Validates whether an address is in the correct format for this blockchain.
    /// </summary>
    /// <param name="address">The blockchain wallet address.</param>
    bool ValidateAddress(string address);
}
