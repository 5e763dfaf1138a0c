/*
 * Fetches current and historical prices for securities, picking a provider by security type and by
 * which API keys are configured. Current prices split the input into crypto, priced through
 * CoinGecko, and everything else, priced through Alpha Vantage, and merge both into one
 * MarketDataResult. Securities without a price are recorded as Errors, and those not attempted are
 * recorded as Skipped. Historical prices pick CryptoCompare, Binance or Alpha Vantage for a single
 * security and report every failure as an Error string instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using RenlaRa.Domain.Investments;
using RenlaRa.Infrastructure.MarketData.AlphaVantage;
using RenlaRa.Infrastructure.MarketData.Binance;
using RenlaRa.Infrastructure.MarketData.CoinGecko;
using RenlaRa.Infrastructure.MarketData.CryptoCompare;
using RenlaRa.Application.Investments.Services;

namespace RenlaRa.Infrastructure.MarketData;

internal class MarketDataService : IMarketDataService
{
    private readonly CoinGeckoProvider _coinGeckoProvider;
    private readonly AlphaVantageProvider _alphaVantageProvider;
    private readonly BinanceProvider _binanceProvider;
    private readonly CryptoCompareProvider _cryptoCompareProvider;
    private readonly IMarketDataSettingsProvider _settingsProvider;
    private readonly ILogger<MarketDataService> _logger;

    public MarketDataService(
        CoinGeckoProvider coinGeckoProvider,
        AlphaVantageProvider alphaVantageProvider,
        BinanceProvider binanceProvider,
        CryptoCompareProvider cryptoCompareProvider,
        IMarketDataSettingsProvider settingsProvider,
        ILogger<MarketDataService> logger)
    {
        _coinGeckoProvider = coinGeckoProvider;
        _alphaVantageProvider = alphaVantageProvider;
        _binanceProvider = binanceProvider;
        _cryptoCompareProvider = cryptoCompareProvider;
        _settingsProvider = settingsProvider;
        _logger = logger;
    }

    /// <summary>
    /// An empty input list returns an empty result without calling any provider.
    /// </summary>
    public async Task<MarketDataResult> GetPricesAsync(IReadOnlyList<Security> securities,
        CancellationToken cancellationToken = default)
    {
        var result = new MarketDataResult();

        // The two filters are complementary, so each security lands in exactly one list; any
        // non-crypto type, not only stocks, goes to Alpha Vantage.
        var cryptoSecurities = securities.Where(s => s.Type == SecurityType.Crypto).ToList();
        var stockSecurities = securities.Where(s => s.Type != SecurityType.Crypto).ToList();

        // Crypto via CoinGecko (keyless)
        if (cryptoSecurities.Count > 0)
        {
            // Prices are keyed by security Id, so later entries for the same Id overwrite earlier
            // ones in result.Prices.
            var cryptoPrices = await _coinGeckoProvider.GetPricesAsync(cryptoSecurities, cancellationToken);
            foreach (var kv in cryptoPrices)
                result.Prices[kv.Key] = kv.Value;

            // Any crypto Id missing from the returned dictionary is reported as lacking a mapping,
            // whatever the actual cause was.
            var cryptoMissed = cryptoSecurities.Where(s => !cryptoPrices.ContainsKey(s.Id)).ToList();
            foreach (var missed in cryptoMissed)
                result.Errors.Add($"{missed.Symbol} (no CoinGecko mapping)");
        }

        if (stockSecurities.Count > 0)
        {
            // The key is read once per call; a blank or whitespace key counts as missing, and
            // those securities are reported under Skipped rather than Errors.
            var apiKey = _settingsProvider.GetAlphaVantageApiKey();
            if (string.IsNullOrWhiteSpace(apiKey))
            {
                foreach (var s in stockSecurities)
                    result.Skipped.Add($"{s.Symbol} (no Alpha Vantage API key)");
                _logger.LogInformation("Skipping {Count} stock/ETF securities - no Alpha Vantage API key configured", stockSecurities.Count);
            }
            else
            {
                var stockPrices = await _alphaVantageProvider.GetPricesAsync(stockSecurities, apiKey, cancellationToken);
                foreach (var kv in stockPrices)
                    result.Prices[kv.Key] = kv.Value;

                // Any stock without a returned price is reported as a failed fetch, including
                // symbols the provider silently dropped.
                var stockMissed = stockSecurities.Where(s => !stockPrices.ContainsKey(s.Id)).ToList();
                foreach (var missed in stockMissed)
                    result.Errors.Add($"{missed.Symbol} (Alpha Vantage fetch failed)");
            }
        }

        return result;
    }

    public async Task<RenlaRa.Application.Investments.DTOs.HistoricalDataResult> GetHistoricalPricesAsync(
        Security security,
        DateOnly fromDate,
        CancellationToken cancellationToken = default,
        CryptoHistoricalProvider? cryptoProvider = null)
    {
        // A blank symbol returns at once, before any provider or key lookup.
        if (string.IsNullOrWhiteSpace(security.Symbol))
            return new RenlaRa.Application.Investments.DTOs.HistoricalDataResult { Error = "Security has no symbol" };

        try
        {
            List<RenlaRa.Application.Investments.DTOs.HistoricalPricePointDto> prices;

            if (security.Type == SecurityType.Crypto)
            {
                // Respect the caller's explicit choice; default to CryptoCompare only when
                // a key is configured, otherwise Binance. This keeps the service usable
                // without any key.
                var useCryptoCompare = cryptoProvider == CryptoHistoricalProvider.CryptoCompare
                    || (cryptoProvider is null && !string.IsNullOrWhiteSpace(_settingsProvider.GetCryptoCompareApiKey()));

                if (useCryptoCompare)
                {
                    var ccKey = _settingsProvider.GetCryptoCompareApiKey();
                    // Reached only when CryptoCompare was requested explicitly without a key,
                    // because the default path already required a key.
                    if (string.IsNullOrWhiteSpace(ccKey))
                        return new RenlaRa.Application.Investments.DTOs.HistoricalDataResult
                        {
                            Error = $"No CryptoCompare API key configured for {security.Symbol}. Register for a free key at cryptocompare.com."
                        };
                    _logger.LogInformation("Fetching historical prices for {Symbol} from CryptoCompare", security.Symbol);
                    prices = await _cryptoCompareProvider.GetHistoricalPricesAsync(security.Symbol, fromDate, ccKey, cancellationToken);
                }
                else
                {
                    _logger.LogInformation("Fetching historical prices for {Symbol} from Binance", security.Symbol);
                    prices = await _binanceProvider.GetHistoricalPricesAsync(security.Symbol, fromDate, cancellationToken);
                }
            }
            else
            {
                var apiKey = _settingsProvider.GetAlphaVantageApiKey();
                if (string.IsNullOrWhiteSpace(apiKey))
                    return new RenlaRa.Application.Investments.DTOs.HistoricalDataResult
                    {
                        Error = $"No Alpha Vantage API key configured for {security.Symbol}"
                    };

                prices = await _alphaVantageProvider.GetHistoricalPricesAsync(security.Symbol, fromDate, apiKey, cancellationToken);
            }

            // An empty list is turned into an Error so callers never get a success result without
            // data.
            if (prices.Count == 0)
                return new RenlaRa.Application.Investments.DTOs.HistoricalDataResult
                {
                    Error = $"No historical data returned for {security.Symbol}"
                };

            // The summary reports prices[0] and prices[^1] as the range, so it reads as start to
            // end only when the provider returns points in date order.
            return new RenlaRa.Application.Investments.DTOs.HistoricalDataResult
            {
                Prices = prices,
                Summary = $"Fetched {prices.Count} daily records for {security.Symbol} " +
                          $"from {prices[0].Date} to {prices[^1].Date}"
            };
        }
        catch (Exception ex)
        {
            // Every exception, cancellation included, is logged and returned as an Error result
            // rather than propagated to the caller.
            _logger.LogError(ex, "Historical price fetch failed for {Symbol}", security.Symbol);
            return new RenlaRa.Application.Investments.DTOs.HistoricalDataResult
            {
                Error = $"Failed to fetch historical data for {security.Symbol}: {ex.Message}"
            };
        }
    }
}
