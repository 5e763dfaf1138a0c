using System.Text.RegularExpressions;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Infrastructure.MarketData.Wallet;

/// <summary>
/// Validates cryptocurrency wallet addresses by network using regex patterns.
/// </summary>
internal static class AddressValidator
{
    // EVM-compatible addresses: 0x followed by 40 hex characters.
    // Covers Ethereum, BSC, Polygon, Avalanche and the other EVM-style networks below.
    private static readonly Regex EthereumPattern = new("^0x[0-9a-fA-F]{40}$", RegexOptions.Compiled);

    // Bitcoin Legacy (P2PKH/P2SH): Starts with '1' or '3' and is 26-35 Base58Check chars.
    private static readonly Regex BitcoinLegacyPattern = new("^[13][a-km-zA-HJ-NP-Z1-9]{25,34}$", RegexOptions.Compiled);

    // Bitcoin Bech32: Starts with 'bc1' and is 42 to 62 characters long.
    private static readonly Regex BitcoinBech32Pattern = new("^bc1[a-z0-9]{39,59}$", RegexOptions.Compiled);

    // Solana: Base58, 32-44 characters.
    private static readonly Regex SolanaPattern = new("^[1-9A-HJ-NP-Za-km-z]{32,44}$", RegexOptions.Compiled);

    // Ripple (XRP): Starts with 'r' and is 25-35 characters long.
    private static readonly Regex RipplePattern = new("^r[1-9A-HJ-NP-Za-km-z]{24,34}$", RegexOptions.Compiled);

    // Stellar (XLM): Starts with 'G' and is exactly 56 characters (A-Z and 2-7 only).
    private static readonly Regex StellarPattern = new("^G[A-Z2-7]{55}$", RegexOptions.Compiled);

    // Dash: Starts with 'X' and is 34 characters long (Base58, no 0, O, I, l).
    private static readonly Regex DashPattern = new("^X[1-9A-HJ-NP-Za-km-z]{33}$", RegexOptions.Compiled);

    // Cardano (Shelley): Starts with 'addr1' followed by 50-100 lowercase alphanumeric characters.
    private static readonly Regex CardanoPattern = new("^addr1[a-z0-9]{50,100}$", RegexOptions.Compiled);

    /// <summary>
    /// Returns true only when the address matches the pattern chosen for the network; any network
    /// not listed falls to the default arm and is rejected, so a new enum member needs its own arm
    /// here before its provider can accept any address.
    /// </summary>
    public static bool IsValid(BlockchainNetwork network, string address)
    {
        // Null, empty and whitespace-only input is rejected before any regex runs, so the patterns
        // never see a null string.
        if (string.IsNullOrWhiteSpace(address))
        {
            return false;
        }

        // Every EVM-style network shares the Ethereum pattern, which checks only the 0x prefix,
        // length and hex characters; mixed-case checksums are not verified, so a well-formed
        // address with a wrong checksum still passes.
        return network switch
        {
            BlockchainNetwork.Ethereum => EthereumPattern.IsMatch(address),
            BlockchainNetwork.Bitcoin => BitcoinLegacyPattern.IsMatch(address) || BitcoinBech32Pattern.IsMatch(address),
            BlockchainNetwork.Solana => SolanaPattern.IsMatch(address),
            BlockchainNetwork.Ripple => RipplePattern.IsMatch(address),
            BlockchainNetwork.Stellar => StellarPattern.IsMatch(address),
            BlockchainNetwork.Dash => DashPattern.IsMatch(address),
            BlockchainNetwork.BnbSmartChain => EthereumPattern.IsMatch(address),
            BlockchainNetwork.Polygon => EthereumPattern.IsMatch(address),
            BlockchainNetwork.Avalanche => EthereumPattern.IsMatch(address),
            BlockchainNetwork.Cardano => CardanoPattern.IsMatch(address),
            BlockchainNetwork.Arbitrum => EthereumPattern.IsMatch(address),
            BlockchainNetwork.Optimism => EthereumPattern.IsMatch(address),
            BlockchainNetwork.Fantom => EthereumPattern.IsMatch(address),
            BlockchainNetwork.ZkSync => EthereumPattern.IsMatch(address),
            BlockchainNetwork.Base => EthereumPattern.IsMatch(address),
            BlockchainNetwork.Blast => EthereumPattern.IsMatch(address),
            BlockchainNetwork.Gnosis => EthereumPattern.IsMatch(address),
            BlockchainNetwork.Celo => EthereumPattern.IsMatch(address),
            BlockchainNetwork.Harmony => EthereumPattern.IsMatch(address),
            BlockchainNetwork.Cronos => EthereumPattern.IsMatch(address),
            BlockchainNetwork.Hedera => EthereumPattern.IsMatch(address),
            BlockchainNetwork.Linea => EthereumPattern.IsMatch(address),
            BlockchainNetwork.Scroll => EthereumPattern.IsMatch(address),
            BlockchainNetwork.Mantle => EthereumPattern.IsMatch(address),
            BlockchainNetwork.Moonbeam => EthereumPattern.IsMatch(address),
            _ => false
        };
    }
}
