/*
 * Translates ticker symbols such as BTC into the coin IDs that CoinGecko uses, through a fixed
 * in-process table. Lookups ignore case and the whitespace around a symbol. Symbols missing from
 * the table yield false, and CoinGeckoProvider logs and skips them.
 */
namespace RenlaRa.Infrastructure.MarketData.CoinGecko;

internal static class CoinGeckoSymbolMap
{
    /// <summary>
    /// Keys are compared with OrdinalIgnoreCase, so "btc", "Btc" and "BTC" match the same entry,
    /// and the mixed-case "xDAI" key also matches "XDAI". Entries are set through the indexer, so a
    /// repeated key would quietly keep the last value instead of throwing. Several symbols may
    /// share one ID, as MATIC and POL do. Adding a symbol means adding one line here with its exact
    /// CoinGecko ID.
    /// </summary>
    private static readonly Dictionary<string, string> SymbolToId = new(StringComparer.OrdinalIgnoreCase)
    {
        ["BTC"] = "bitcoin",
        ["ETH"] = "ethereum",
        ["USDT"] = "tether",
        ["BNB"] = "binancecoin",
        ["SOL"] = "solana",
        ["USDC"] = "usd-coin",
        ["XRP"] = "ripple",
        ["DOGE"] = "dogecoin",
        ["ADA"] = "cardano",
        ["TRX"] = "tron",
        ["AVAX"] = "avalanche-2",
        ["SHIB"] = "shiba-inu",
        ["DOT"] = "polkadot",
        ["LINK"] = "chainlink",
        ["TON"] = "the-open-network",
        ["BCH"] = "bitcoin-cash",
        ["MATIC"] = "matic-network",
        ["POL"] = "matic-network",
        ["DAI"] = "dai",
        ["LTC"] = "litecoin",
        ["ICP"] = "internet-computer",
        ["UNI"] = "uniswap",
        ["ATOM"] = "cosmos",
        ["ETC"] = "ethereum-classic",
        ["XLM"] = "stellar",
        ["NEAR"] = "near",
        ["APT"] = "aptos",
        ["FIL"] = "filecoin",
        ["ARB"] = "arbitrum",
        ["OP"] = "optimism",
        ["HBAR"] = "hedera-hashgraph",
        ["MKR"] = "maker",
        ["VET"] = "vechain",
        ["ALGO"] = "algorand",
        ["GRT"] = "the-graph",
        ["AAVE"] = "aave",
        ["FTM"] = "fantom",
        ["SAND"] = "the-sandbox",
        ["MANA"] = "decentraland",
        ["AXS"] = "axie-infinity",
        ["THETA"] = "theta-token",
        ["XTZ"] = "tezos",
        ["EOS"] = "eos",
        ["FLOW"] = "flow",
        ["CRO"] = "crypto-com-chain",
        ["SNX"] = "havven",
        ["EGLD"] = "elrond-erd-2",
        ["RPL"] = "rocket-pool",
        ["LDO"] = "lido-dao",
        ["IMX"] = "immutable-x",
        ["RNDR"] = "render-token",
        ["INJ"] = "injective-protocol",
        ["SUI"] = "sui",
        ["SEI"] = "sei-network",
        ["STX"] = "blockstack",
        ["PEPE"] = "pepe",
        ["WIF"] = "dogwifcoin",
        ["BONK"] = "bonk",
        ["FLOKI"] = "floki",
        ["FET"] = "fetch-ai",
        ["RUNE"] = "thorchain",
        ["COMP"] = "compound-governance-token",
        ["CRV"] = "curve-dao-token",
        ["ENS"] = "ethereum-name-service",
        ["GALA"] = "gala",
        ["CHZ"] = "chiliz",
        ["KAVA"] = "kava",
        ["ZEC"] = "zcash",
        ["XMR"] = "monero",
        ["NEO"] = "neo",
        ["IOTA"] = "iota",
        ["ZIL"] = "zilliqa",
        ["ENJ"] = "enjincoin",
        ["BAT"] = "basic-attention-token",
        ["DASH"] = "dash",
        ["WAVES"] = "waves",
        ["1INCH"] = "1inch",
        ["SUSHI"] = "sushi",
        ["YFI"] = "yearn-finance",
        ["KSM"] = "kusama",
        ["CELO"] = "celo",
        ["ONE"] = "harmony",
        ["QTUM"] = "qtum",
        ["ICX"] = "icon",
        ["ZRX"] = "0x",
        ["BAL"] = "balancer",
        ["ANKR"] = "ankr",
        ["SKL"] = "skale",
        ["STORJ"] = "storj",
        ["RLC"] = "iexec-rlc",
        ["ROSE"] = "oasis-network",
        ["MINA"] = "mina-protocol",
        ["KAS"] = "kaspa",
        ["TIA"] = "celestia",
        ["JUP"] = "jupiter-exchange-solana",
        ["W"] = "wormhole",
        ["PYTH"] = "pyth-network",
        ["JTO"] = "jito-governance-token",
        ["GLMR"] = "moonbeam",
        ["MNT"] = "mantle",
        ["PLS"] = "pulsechain",
        ["RON"] = "ronin",
        ["xDAI"] = "xdai"
    };

    public static bool TryGetCoinId(string symbol, out string coinId)
    {
        // Trims before the lookup, so " eth " finds "ethereum"; symbol must not be null. On a
        // miss, TryGetValue leaves coinId null despite the non-null signature, so callers must
        // check the return value before using it.
        return SymbolToId.TryGetValue(symbol.Trim(), out coinId!);
    }
}
