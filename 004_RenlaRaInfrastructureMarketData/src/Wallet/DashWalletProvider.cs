/*
 * Reports the balance of a Dash address. It tries Blockchair first and uses Insight only when the
 * Blockchair attempt fails, then keeps each successful result in the injected memory cache for ten
 * minutes per address. Each helper turns its own exceptions into failed WalletSyncResults, so
 * GetBalancesAsync only has to branch on IsSuccess. The API key is read through a delegate on
 * every Blockchair attempt, so each request uses whatever value the delegate returns at that
 * moment.
 */
using System.Net.Http;
using System.Net;
using System.Text.Json;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Investments.Interfaces;
using RenlaRa.Application.Investments.Records;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Infrastructure.MarketData.Wallet;

internal sealed class DashWalletProvider(
    HttpClient httpClient,
    IMemoryCache cache,
    Func<string> getApiKey,
    ILogger<DashWalletProvider> logger) : IWalletBalanceProvider
{
    private const string BlockchairBaseUrl = "https://api.blockchair.com/dash/dashboards/address";
    private const string InsightBaseUrl = "https://insight.dash.org/insight-api/addr";
    /// <summary>
    /// Applies only to successful results; failures are never cached, so the next call queries the
    /// APIs again.
    /// </summary>
    private static readonly TimeSpan CacheDuration = TimeSpan.FromMinutes(10);

    private readonly HttpClient _httpClient = httpClient;
    private readonly IMemoryCache _cache = cache;
    private readonly Func<string> _getApiKey = getApiKey;
    private readonly ILogger<DashWalletProvider> _logger = logger;

    public BlockchainNetwork Network => BlockchainNetwork.Dash;

    public bool ValidateAddress(string address) => AddressValidator.IsValid(Network, address);

    /// <summary>
    /// Fetches Dash balance using Blockchair API with API key if configured,
    /// falling back to Dash Insight API if Blockchair fails.
    /// </summary>
    public async Task<WalletSyncResult> GetBalancesAsync(string address, CancellationToken ct = default)
    {
        if (!ValidateAddress(address))
        {
            return WalletSyncResult.Failed($"Invalid Dash address: {address}");
        }

        // The prefix keeps these entries apart from other keys in the same IMemoryCache, and the
        // full address makes the entry specific to one wallet.
        var cacheKey = $"dash-balance:{address}";

        // Cache hit
        if (_cache.TryGetValue(cacheKey, out WalletSyncResult? cachedResult) && cachedResult != null)
        {
            // A cached result can be up to ten minutes old; callers get the stored instance
            // itself.
            _logger.LogDebug("Dash: returning cached balance for {Address}", $"{address[..10]}...");
            return cachedResult;
        }

        // Try Blockchair first
        var result = await TryBlockchairAsync(address, ct);

        // Fallback to Dash Insight if Blockchair failed
        if (!result.IsSuccess)
        {
            // Any failure triggers this fallback, including a 429 or a cancellation; with a
            // cancelled token the Insight attempt fails as well.
            _logger.LogInformation("Blockchair failed ({Error}), falling back to Dash Insight API", result.Error);
            result = await TryInsightAsync(address, ct);
        }

        if (result.IsSuccess)
        {
            // Set with a TimeSpan gives an absolute expiry measured from now, so reading the entry
            // does not extend its life.
            _cache.Set(cacheKey, result, CacheDuration);
        }

        return result;
    }

    private async Task<WalletSyncResult> TryBlockchairAsync(string address, CancellationToken ct)
    {
        try
        {
            // The delegate is called on every attempt; a blank or whitespace key selects the URL
            // without a key.
            var key = _getApiKey();
            // The two URLs differ only in the ?key= query parameter.
            var url = string.IsNullOrWhiteSpace(key)
                ? $"https://api.blockchair.com/dash/dashboards/address/{address}"
                : $"{BlockchairBaseUrl}/{address}?key={key}";

            using var response = await _httpClient.GetAsync(url, ct);
            response.EnsureSuccessStatusCode();

            var content = await response.Content.ReadAsStringAsync(ct);
            using var doc = JsonDocument.Parse(content);

            var dataElement = doc.RootElement.GetProperty("data");
            // Blockchair puts each result under the exact address string that was queried; if that
            // entry is missing, the failure sends the caller to Insight.
            if (!dataElement.TryGetProperty(address, out var addressData))
            {
                return WalletSyncResult.Failed("Unexpected Blockchair API response: address data not found.");
            }

            var addressInfo = addressData.GetProperty("address");
            // The balance is an integer count of duffs, 10^8 per DASH. Example: 250,000,000 duffs
            // divided below gives 2.5 DASH.
            var duffs = addressInfo.GetProperty("balance").GetInt64();
            var balance = duffs / 100_000_000m;

            _logger.LogInformation("Dash: fetched balance via Blockchair for {Address}", $"{address[..10]}...");

            return WalletSyncResult.Success(
                new[] { new WalletTokenBalance("DASH", "Dash", balance, 8, null) }
            );
        }
        catch (OperationCanceledException)
        {
            return WalletSyncResult.Failed("Operation was cancelled.");
        }
        catch (HttpRequestException httpEx) when (httpEx.StatusCode == HttpStatusCode.TooManyRequests)
        {
            // This failure is not final; GetBalancesAsync then tries Insight.
            _logger.LogWarning("Blockchair API rate limit reached for Dash balance fetch");
            return WalletSyncResult.Failed("Blockchair API rate limit reached.");
        }
        catch (Exception ex)
        {
            // Logged as a warning rather than an error because the Insight fallback still follows.
            _logger.LogWarning(ex, "Blockchair API failed for Dash address {Address}", $"{address[..10]}...");
            return WalletSyncResult.Failed($"Blockchair API failed: {ex.Message}");
        }
    }

    private async Task<WalletSyncResult> TryInsightAsync(string address, CancellationToken ct)
    {
        try
        {
            // Needs no API key; only the address goes in the path.
            var url = $"{InsightBaseUrl}/{address}";

            using var response = await _httpClient.GetAsync(url, ct);
            response.EnsureSuccessStatusCode();

            var content = await response.Content.ReadAsStringAsync(ct);
            using var doc = JsonDocument.Parse(content);

            // Insight's balance is used as it comes, with no unit division, unlike Blockchair's
            // integer duff count.
            var balance = doc.RootElement.GetProperty("balance").GetDecimal();

            _logger.LogInformation("Dash: fetched balance via Insight fallback for {Address}", $"{address[..10]}...");

            return WalletSyncResult.Success(
                new[] { new WalletTokenBalance("DASH", "Dash", balance, 8, null) }
            );
        }
        catch (OperationCanceledException)
        {
            return WalletSyncResult.Failed("Operation was cancelled.");
        }
        catch (HttpRequestException httpEx) when (httpEx.StatusCode == HttpStatusCode.TooManyRequests)
        {
            _logger.LogWarning("Dash Insight API rate limit reached");
            return WalletSyncResult.Failed("Both Blockchair and Insight APIs are rate-limited. Please try again later.");
        }
        catch (Exception ex)
        {
            // Logged as an error because no provider is left to try after Insight.
            _logger.LogError(ex, "Failed to fetch Dash balance from both Blockchair and Insight for {Address}", $"{address[..10]}...");
            return WalletSyncResult.Failed($"Failed to fetch Dash balance from all providers: {ex.Message}");
        }
    }
}
