/*
 * Turns each BlockchainNetwork value into fixed metadata: display text, the native coin's symbol
 * and name, whether the chain is EVM-compatible, and the chain identifier used with the Moralis
 * API. Each method is a self-contained switch expression with no shared state, so the methods can
 * be called in any order and always give the same answer for the same value. Values with no arm
 * fall back to the enum's ToString() text in the string methods, to false in IsEvmCompatible, and
 * to null in GetMoralisChainId. A newly added network therefore needs an arm in every switch, or
 * it quietly gets the fallback.
 */
namespace RenlaRa.Domain.Investments;

/// <summary>
/// Extension methods for BlockchainNetwork enum.
/// </summary>
public static class BlockchainNetworkExtensions
{
    /// <summary>
    /// Gets the display name for the blockchain network.
    /// </summary>
    public static string GetDisplayName(this BlockchainNetwork network)
    {
        // Several arms differ from the member name: Ripple gives "XRP Ledger" and OpBnb gives
        // "opBNB". Any value without an arm gives ToString(), which is the member name for a
        // defined value or its number for an undefined cast.
        return network switch
        {
            BlockchainNetwork.Ethereum => "Ethereum",
            BlockchainNetwork.Bitcoin => "Bitcoin",
            BlockchainNetwork.Solana => "Solana",
            BlockchainNetwork.Ripple => "XRP Ledger",
            BlockchainNetwork.Stellar => "Stellar",
            BlockchainNetwork.Dash => "Dash",
            BlockchainNetwork.BnbSmartChain => "BNB Smart Chain",
            BlockchainNetwork.Polygon => "Polygon",
            BlockchainNetwork.Avalanche => "Avalanche",
            BlockchainNetwork.Cardano => "Cardano",
            BlockchainNetwork.Arbitrum => "Arbitrum",
            BlockchainNetwork.Optimism => "Optimism",
            BlockchainNetwork.Base => "Base",
            BlockchainNetwork.Fantom => "Fantom",
            BlockchainNetwork.Cronos => "Cronos",
            BlockchainNetwork.Linea => "Linea",
            BlockchainNetwork.ZkSync => "zkSync",
            BlockchainNetwork.PolygonZkEvm => "Polygon zkEVM",
            BlockchainNetwork.Moonbeam => "Moonbeam",
            BlockchainNetwork.Gnosis => "Gnosis",
            BlockchainNetwork.Blast => "Blast",
            BlockchainNetwork.Mantle => "Mantle",
            BlockchainNetwork.PulseChain => "PulseChain",
            BlockchainNetwork.Ronin => "Ronin",
            BlockchainNetwork.OpBnb => "opBNB",
            _ => network.ToString()
        };
    }

    /// <summary>
    /// Gets the native token symbol for the blockchain network.
    /// </summary>
    public static string GetNativeSymbol(this BlockchainNetwork network)
    {
        // Many networks share a symbol. Arbitrum, Optimism, Base, Linea, ZkSync, PolygonZkEvm and
        // Blast all return "ETH", and OpBnb returns "BNB" like BnbSmartChain. Grouping by symbol
        // alone would merge those networks.
        return network switch
        {
            BlockchainNetwork.Ethereum => "ETH",
            BlockchainNetwork.Bitcoin => "BTC",
            BlockchainNetwork.Solana => "SOL",
            BlockchainNetwork.Ripple => "XRP",
            BlockchainNetwork.Stellar => "XLM",
            BlockchainNetwork.Dash => "DASH",
            BlockchainNetwork.BnbSmartChain => "BNB",
            BlockchainNetwork.Polygon => "POL",
            BlockchainNetwork.Avalanche => "AVAX",
            BlockchainNetwork.Cardano => "ADA",
            BlockchainNetwork.Arbitrum => "ETH",
            BlockchainNetwork.Optimism => "ETH",
            BlockchainNetwork.Base => "ETH",
            BlockchainNetwork.Fantom => "FTM",
            BlockchainNetwork.Cronos => "CRO",
            BlockchainNetwork.Linea => "ETH",
            BlockchainNetwork.ZkSync => "ETH",
            BlockchainNetwork.PolygonZkEvm => "ETH",
            BlockchainNetwork.Moonbeam => "GLMR",
            BlockchainNetwork.Gnosis => "xDAI",
            BlockchainNetwork.Blast => "ETH",
            BlockchainNetwork.Mantle => "MNT",
            BlockchainNetwork.PulseChain => "PLS",
            BlockchainNetwork.Ronin => "RON",
            BlockchainNetwork.OpBnb => "BNB",
            _ => network.ToString()
        };
    }

    /// <summary>
    /// Gets the native token name for the blockchain network.
    /// </summary>
    public static string GetNativeTokenName(this BlockchainNetwork network)
    {
        // Follows GetNativeSymbol arm for arm, so networks that share a symbol there also share a
        // name here; for example, Base and Ethereum both give "Ethereum". Gnosis differs only in
        // case between the two methods: "xDai" here and "xDAI" as its symbol.
        return network switch
        {
            BlockchainNetwork.Ethereum => "Ethereum",
            BlockchainNetwork.Bitcoin => "Bitcoin",
            BlockchainNetwork.Solana => "Solana",
            BlockchainNetwork.Ripple => "XRP",
            BlockchainNetwork.Stellar => "Stellar Lumens",
            BlockchainNetwork.Dash => "Dash",
            BlockchainNetwork.BnbSmartChain => "BNB",
            BlockchainNetwork.Polygon => "POL",
            BlockchainNetwork.Avalanche => "Avalanche",
            BlockchainNetwork.Cardano => "Cardano",
            BlockchainNetwork.Arbitrum => "Ethereum",
            BlockchainNetwork.Optimism => "Ethereum",
            BlockchainNetwork.Base => "Ethereum",
            BlockchainNetwork.Fantom => "Fantom",
            BlockchainNetwork.Cronos => "Cronos",
            BlockchainNetwork.Linea => "Ethereum",
            BlockchainNetwork.ZkSync => "Ethereum",
            BlockchainNetwork.PolygonZkEvm => "Ethereum",
            BlockchainNetwork.Moonbeam => "Glimmer",
            BlockchainNetwork.Gnosis => "xDai",
            BlockchainNetwork.Blast => "Ethereum",
            BlockchainNetwork.Mantle => "Mantle",
            BlockchainNetwork.PulseChain => "PulseChain",
            BlockchainNetwork.Ronin => "Ronin",
            BlockchainNetwork.OpBnb => "BNB",
            _ => network.ToString()
        };
    }

    /// <summary>
    /// Determines if this is an EVM-compatible network.
    /// </summary>
    public static bool IsEvmCompatible(this BlockchainNetwork network)
    {
        // The nineteen networks listed here are exactly the ones GetMoralisChainId maps to a
        // non-null id. A true result here therefore means that method returns an identifier.
        // Bitcoin, Solana, Ripple, Stellar, Dash, Cardano and any unlisted value give false; keep
        // this list and the Moralis list in step.
        return network switch
        {
            BlockchainNetwork.Ethereum or
            BlockchainNetwork.BnbSmartChain or
            BlockchainNetwork.Polygon or
            BlockchainNetwork.Avalanche or
            BlockchainNetwork.Arbitrum or
            BlockchainNetwork.Optimism or
            BlockchainNetwork.Base or
            BlockchainNetwork.Fantom or
            BlockchainNetwork.Cronos or
            BlockchainNetwork.Linea or
            BlockchainNetwork.ZkSync or
            BlockchainNetwork.PolygonZkEvm or
            BlockchainNetwork.Moonbeam or
            BlockchainNetwork.Gnosis or
            BlockchainNetwork.Blast or
            BlockchainNetwork.Mantle or
            BlockchainNetwork.PulseChain or
            BlockchainNetwork.Ronin or
            BlockchainNetwork.OpBnb => true,
            _ => false
        };
    }

    /// <summary>
    /// Gets the API chain identifier for Moralis API.
    /// </summary>
    public static string? GetMoralisChainId(this BlockchainNetwork network)
    {
        // Returns null for Bitcoin, Solana, Ripple, Stellar, Dash, Cardano and any unlisted value,
        // so callers must handle null before building a request. Most ids are the lowercased
        // member name; the exceptions are Ethereum → "eth", BnbSmartChain → "bsc" and PolygonZkEvm
        // → "polygon_zkevm".
        return network switch
        {
            BlockchainNetwork.Ethereum => "eth",
            BlockchainNetwork.BnbSmartChain => "bsc",
            BlockchainNetwork.Polygon => "polygon",
            BlockchainNetwork.Avalanche => "avalanche",
            BlockchainNetwork.Arbitrum => "arbitrum",
            BlockchainNetwork.Optimism => "optimism",
            BlockchainNetwork.Base => "base",
            BlockchainNetwork.Fantom => "fantom",
            BlockchainNetwork.Cronos => "cronos",
            BlockchainNetwork.Linea => "linea",
            BlockchainNetwork.ZkSync => "zksync",
            BlockchainNetwork.PolygonZkEvm => "polygon_zkevm",
            BlockchainNetwork.Moonbeam => "moonbeam",
            BlockchainNetwork.Gnosis => "gnosis",
            BlockchainNetwork.Blast => "blast",
            BlockchainNetwork.Mantle => "mantle",
            BlockchainNetwork.PulseChain => "pulsechain",
            BlockchainNetwork.Ronin => "ronin",
            BlockchainNetwork.OpBnb => "opbnb",
            _ => null
        };
    }
}
