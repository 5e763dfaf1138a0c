namespace RenlaRa.Domain.Investments;

/// <summary>
/// Values are implicit, so stored numbers depend on declaration order; add new networks only at the
/// end. The comments give the native symbol and the usual address prefix or shape.
/// </summary>
public enum BlockchainNetwork
{
    // ═══════════════════════════════════════════════════════════════
    // TOP FIVE — Setup rows
    // ═══════════════════════════════════════════════════════════════
    Ethereum,               // ETH — 0x, letters
    Bitcoin,                // BTC — 1/3/bc1
    Solana,                 // SOL — base58, ~44 chars
    Ripple,                 // XRP — r, ~34 chars
    Stellar,                // XLM — G, 56 chars

    // ═══════════════════════════════════════════════════════════════
    // Remaining historical networks
    // ═══════════════════════════════════════════════════════════════
    Dash,                   // DASH — X, P (legacy/abandoned)
    /// <summary>
    /// Several networks below share the 0x address form, so the prefix alone cannot tell the
    /// network.
    /// </summary>
    BnbSmartChain,          // BNB — 0x  (not in first 5)

    Polygon,                // MATIC — 0x (pre-2023)
    Avalanche,              // AVAX — 0x, X, P
    Cardano,                // ADA — addr1, DdzFF, Ae2
    Arbitrum,               // ARB — 0x (after 2023)
    Optimism,               // OP — 0x (after 2023)
    Base,                   // ETH/0x (Coinbase L2)
    Fantom,                 // FTM — 0x, tpp
    Cronos,                 // CRO — 0x, cro
    Linea,                  // ETH/0x
    ZkSync,                 // ETH/0x
    PolygonZkEvm,           // ETH/0x
    Moonbeam,               // BTC/0x
    Gnosis,                 // xDai — 0x
    Blast,                  // ETH/0x
    Mantle,                 // MNT — 0x
    PulseChain,             // PLSC — 0x
    Ronin,                  // RON — ronin:
    OpBnb,                  // BNB — 0x (low volume alt BNB network)

    // Networks the wallet providers register (EVM, 0x addresses)
    Kava,
    Scroll,
    Aurora,
    Celo,
    Rootstock,
    Harmony,
    Hedera
}
