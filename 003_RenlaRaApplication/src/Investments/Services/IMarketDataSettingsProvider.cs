namespace RenlaRa.Application.Investments.Services;

/// <summary>
/// Provides access to market data API credentials.
/// </summary>
public interface IMarketDataSettingsProvider
{
    /// <summary>
    /// Gets the Alpha Vantage API key.
    /// </summary>
    string GetAlphaVantageApiKey();

    /// <summary>
    /// Gets the CryptoCompare API key.
    /// </summary>
    string GetCryptoCompareApiKey();

    /// <summary>
    /// Gets the Moralis API key (EVM chain balances, price, history).
    /// </summary>
    string GetMoralisApiKey();

    /// <summary>
    /// Gets the Blockchair API key (BTC/LTC balances, exchange rate).
    /// No free anonymous tier exists — empty value disables Blockchair
    /// entirely (no calls are attempted, avoiding 402 spam).
    /// </summary>
    string GetBlockchairApiKey();
}
