/*
 * Fetches current USD prices for crypto securities from CoinGecko in one batched call. Symbols are
 * first translated to coin IDs through CoinGeckoSymbolMap, and unmapped ones are logged and
 * skipped. The reply is mapped back to securities through those same IDs. A new REST client is
 * built and disposed on each call and reads the API key from the supplied delegate, so a changed
 * key takes effect on the next fetch. Errors and cancellation are logged, and whatever prices were
 * collected are returned.
 */
using CoinGecko.Net.Clients;
using CoinGecko.Net.Objects;
using Microsoft.Extensions.Logging;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Infrastructure.MarketData.CoinGecko;

internal class CoinGeckoProvider(
    ILogger<CoinGeckoProvider> logger,
    Func<string> apiKeyProvider,
    string baseAddress)
{
    public async Task<Dictionary<SecurityId, Money>> GetPricesAsync(
        IReadOnlyList<Security> cryptoSecurities,
        CancellationToken cancellationToken)
    {
        var result = new Dictionary<SecurityId, Money>();

        if (cryptoSecurities.Count == 0)
            return result;

        // Build mapping: cryptoSecurity.Symbol → CoinGecko coin ID
        var idToSecurity = new Dictionary<string, Security>();
        var unmapped = new List<string>();

        foreach (var security in cryptoSecurities)
        {
            // The map is keyed by coin ID. When two securities map to one ID, as MATIC and POL do,
            // the later one replaces the earlier and only it receives a price.
            if (CoinGeckoSymbolMap.TryGetCoinId(security.Symbol, out var coinId))
                idToSecurity[coinId] = security;
            else
                unmapped.Add(security.Symbol);
        }

        if (unmapped.Count > 0)
            logger.LogWarning("No CoinGecko mapping for symbols: {Symbols}", string.Join(", ", unmapped));

        // If no symbol could be mapped, no request is sent.
        if (idToSecurity.Count == 0)
            return result;

        try
        {
            using var client = CreateClient();
            var response = await client.Api.GetPricesAsync(
                idToSecurity.Keys.ToArray(),
                ["usd"],
                null,
                false,
                false,
                false,
                false,
                null,
                cancellationToken);

            if (!response.Success || response.Data == null)
            {
                logger.LogError("CoinGecko API failed: {Error}", response.Error?.Message ?? "Unknown error");
                return result;
            }

            foreach (var (coinId, prices) in response.Data)
            {
                // Coin IDs in the reply that were not requested are ignored.
                if (!idToSecurity.TryGetValue(coinId, out var security))
                    continue;

                // Entries without a usd price, or with a null one, are skipped rather than stored
                // as zero.
                if (!prices.TryGetValue("usd", out var usdPrice) || usdPrice == null)
                    continue;

                result[security.Id] = new Money(usdPrice.Value, Currency.USD);
            }

            // The total counts distinct coin IDs, not the input securities.
            logger.LogInformation("CoinGecko: fetched {Count}/{Total} crypto prices", result.Count, idToSecurity.Count);
        }
        catch (OperationCanceledException)
        {
            logger.LogDebug("CoinGecko price fetch was cancelled");
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "CoinGecko price fetch failed");
        }

        return result;
    }

    private CoinGeckoRestClient CreateClient()
    {
        var key = apiKeyProvider();

        // A non-blank key gives the client credentials; otherwise it calls the base address
        // without any.
        if (!string.IsNullOrWhiteSpace(key))
            return new CoinGeckoRestClient(o => { o.BaseAddress = baseAddress; o.ApiCredentials = new CoinGeckoApiCredentials(key, true); });

        return new CoinGeckoRestClient(o => o.BaseAddress = baseAddress);
    }
}
