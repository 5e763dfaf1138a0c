/*
 * Reports the balance of a Bitcoin address. It checks the address, makes one GET request to the
 * Blockstream base URL from configuration, and turns the confirmed funded and spent satoshi totals
 * into a single BTC token balance. HTTP errors, cancellation and unexpected JSON all come back as
 * a failed WalletSyncResult instead of an exception, so callers only need to check for success.
 */
using System.Net.Http;
using System.Net;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using RenlaRa.Application.Investments.Interfaces;
using RenlaRa.Application.Investments.Records;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Infrastructure.MarketData.Wallet;

/// <summary>
/// Bitcoin balance provider; one GET per call with no caching or fallback, so every call reaches
/// Blockstream (at MarketData:BlockstreamBaseUrl) directly.
/// </summary>
internal sealed class BitcoinWalletProvider(HttpClient httpClient, ILogger<BitcoinWalletProvider> logger, IOptions<MarketDataOptions> options) : IWalletBalanceProvider
{
    /// <summary>
    /// Read once when the provider is built; each request appends /address/{address} directly after
    /// this value.
    /// </summary>
    private readonly string BaseUrl = options.Value.BlockstreamBaseUrl;

    private readonly HttpClient _httpClient = httpClient;
    private readonly ILogger<BitcoinWalletProvider> _logger = logger;

    public BlockchainNetwork Network => BlockchainNetwork.Bitcoin;

    public bool ValidateAddress(string address) => AddressValidator.IsValid(Network, address);

    /// <summary>
    /// Fetches Bitcoin balance using the free Blockstream API (blockstream.info).
    /// No API key required.
    /// </summary>
    public async Task<WalletSyncResult> GetBalancesAsync(string address, CancellationToken ct = default)
    {
        // An address that passes validation is at least 26 characters long, which keeps the
        // address[..10] slices in the log calls below in range.
        if (!ValidateAddress(address))
        {
            return WalletSyncResult.Failed($"Invalid Bitcoin address: {address}");
        }

        try
        {
            // Blockstream API expects the address directly in the URL path.
            var url = $"{BaseUrl}/address/{address}";

            using var response = await _httpClient.GetAsync(url, ct);
            response.EnsureSuccessStatusCode();

            var content = await response.Content.ReadAsStringAsync(ct);
            using var doc = JsonDocument.Parse(content);

            if (!doc.RootElement.TryGetProperty("chain_stats", out var chainStats))
            {
                return WalletSyncResult.Failed("Unexpected Blockstream API response: missing chain_stats.");
            }

            // Only chain_stats is read, and the balance is the satoshis received minus the
            // satoshis spent.
            var fundedSum = chainStats.GetProperty("funded_txo_sum").GetInt64();
            // Example: funded 150,000,000 minus spent 50,000,000 leaves 100,000,000 satoshis,
            // which the division below turns into 1.0 BTC.
            var spentSum = chainStats.GetProperty("spent_txo_sum").GetInt64();

            // Satoshis are 10^-8 (total 1e8 per BTC)
            var balance = (fundedSum - spentSum) / 100_000_000m;

            // Only the first ten characters of the address are logged.
            _logger.LogInformation("Bitcoin: fetched balance for {Address}", $"{address[..10]}...");

            return WalletSyncResult.Success(new List<WalletTokenBalance>
            {
                new WalletTokenBalance("BTC", "Bitcoin", balance, 8, null)
            });
        }
        catch (OperationCanceledException)
        {
            // This catch also runs when HttpClient's own timeout fires, because that timeout
            // raises a TaskCanceledException, which derives from OperationCanceledException.
            _logger.LogDebug("Bitcoin balance fetch was cancelled");
            return WalletSyncResult.Failed("Operation was cancelled.");
        }
        catch (HttpRequestException httpEx) when (httpEx.StatusCode == HttpStatusCode.TooManyRequests)
        {
            // EnsureSuccessStatusCode puts the status on the HttpRequestException, so this filter
            // separates 429 from other HTTP failures; it must stay above the general catch.
            _logger.LogWarning("Blockstream API rate limit reached for Bitcoin balance fetch");
            return WalletSyncResult.Failed("Blockstream API rate limit reached. Please try again later.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to fetch Bitcoin balance for {Address}", $"{address[..10]}...");
            return WalletSyncResult.Failed($"Failed to fetch Bitcoin balance: {ex.Message}");
        }
    }
}
