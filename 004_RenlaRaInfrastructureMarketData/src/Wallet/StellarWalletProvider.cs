/*
 * Implements the wallet balance provider for Stellar with a single GET of the account resource
 * from Horizon, turning its balances array into token rows. An invalid address fails before any
 * request. An unknown account (404) is a success with no balances, not an error. The native asset
 * becomes an XLM row whatever its amount. Issued assets are kept only when positive and carry
 * their issuer, and other asset types are ignored. Entries that fail to parse are logged and
 * skipped. HTTP errors, rate limiting and cancellation become failed results.
 */
using System.Globalization;
using System.Net;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Investments.Interfaces;
using RenlaRa.Application.Investments.Records;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Infrastructure.MarketData.Wallet;

/// <summary>
/// Reads account balances from the Stellar Horizon REST API at
/// https://horizon.stellar.org.
/// </summary>
internal sealed class StellarWalletProvider : IWalletBalanceProvider
{
    private const string BaseUrl = "https://horizon.stellar.org";
    private readonly HttpClient _httpClient;
    private readonly ILogger<StellarWalletProvider> _logger;

    public StellarWalletProvider(HttpClient httpClient, ILogger<StellarWalletProvider> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    public BlockchainNetwork Network => BlockchainNetwork.Stellar;

    public bool ValidateAddress(string address) =>
        AddressValidator.IsValid(BlockchainNetwork.Stellar, address);

    public async Task<WalletSyncResult> GetBalancesAsync(string address, CancellationToken ct = default)
    {
        if (!this.ValidateAddress(address))
            return WalletSyncResult.Failed($"Invalid Stellar address: {address}");

        try
        {
            var url = $"{BaseUrl}/accounts/{address}";
            using var response = await this._httpClient.GetAsync(url, ct);

            // The 404 check must come before EnsureSuccessStatusCode, which would otherwise throw
            // and turn an unfunded account into a failure.
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                this._logger.LogInformation("Stellar account {Address} not found (not funded)", address[..10] + "...");
                return WalletSyncResult.Success(Array.Empty<WalletTokenBalance>());
            }

            response.EnsureSuccessStatusCode();

            var json = await response.Content.ReadAsStringAsync(ct);
            using var doc = JsonDocument.Parse(json);

            // A body without balances is a failure, not an empty success.
            if (!doc.RootElement.TryGetProperty("balances", out var balancesElement))
            {
                return WalletSyncResult.Failed("Unexpected Horizon API response: missing balances.");
            }

            var balances = new List<WalletTokenBalance>();
            foreach (var balanceEntry in balancesElement.EnumerateArray())
            {
                try
                {
                    var assetType = balanceEntry.GetProperty("asset_type").GetString() ?? "";
                    // A null balance string is read as 0, and an unparsable one skips the entry.
                    if (!decimal.TryParse(balanceEntry.GetProperty("balance").GetString() ?? "0", NumberStyles.Number, CultureInfo.InvariantCulture, out var amount))
                        continue;

                    if (assetType == "native")
                    {
                        // Native XLM is added even at zero and uses 7 decimals.
                        balances.Add(new WalletTokenBalance("XLM", "Stellar Lumens", amount, 7, null));
                        continue;
                    }

                    if (assetType is "credit_alphanum4" or "credit_alphanum12")
                    {
                        var assetCode = balanceEntry.GetProperty("asset_code").GetString() ?? "UNKNOWN";
                        var assetIssuer = balanceEntry.TryGetProperty("asset_issuer", out var issuerProp) ? issuerProp.GetString() : null;

                        if (amount > 0)
                        {
                            // The asset code serves as both symbol and name. The issuer, when
                            // present, is passed last, and 7 decimals are assumed for every issued
                            // asset.
                            balances.Add(new WalletTokenBalance(assetCode, assetCode, amount, 7, assetIssuer));
                        }
                    }
                }
                catch (Exception ex)
                {
                    // One bad entry is logged and skipped without failing the whole sync.
                    this._logger.LogWarning(ex, "Failed to parse Stellar balance entry");
                }
            }

            this._logger.LogInformation("Stellar: fetched {Count} balances for {Address}", balances.Count, address[..10] + "...");
            return WalletSyncResult.Success(balances);
        }
        catch (OperationCanceledException)
        {
            this._logger.LogDebug("Stellar balance fetch was cancelled");
            return WalletSyncResult.Failed("Operation was cancelled.");
        }
        catch (HttpRequestException ex) when (ex.StatusCode == HttpStatusCode.TooManyRequests)
        {
            this._logger.LogWarning("Horizon API rate limit reached for Stellar balance fetch");
            return WalletSyncResult.Failed("Horizon API rate limit reached. Please try again later.");
        }
        catch (Exception ex)
        {
            this._logger.LogError(ex, "Failed to fetch Stellar balances for {Address}", address[..10] + "...");
            return WalletSyncResult.Failed($"Failed to fetch Stellar balances: {ex.Message}");
        }
    }
}
