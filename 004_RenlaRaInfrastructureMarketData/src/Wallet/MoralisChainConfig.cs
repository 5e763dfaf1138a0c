namespace RenlaRa.Infrastructure.MarketData.Wallet;

using RenlaRa.Domain.Investments;

/// <summary>
/// Configuration for a Moralis chain provider.
/// </summary>
internal sealed record MoralisChainConfig(
    BlockchainNetwork Network,
    int NativeDecimals = 18);
