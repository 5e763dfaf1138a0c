/*
 * Reports the ADA balance of a Cardano address by POSTing the address to the Koios address_info
 * path, relative to the injected client's base address, and converting the lovelace string in the
 * first result entry. An empty result array counts as an address that has never held funds and
 * gives a zero balance. A balance that is missing or can't be parsed gives a failure. Errors, rate
 * limits and cancellation all come back as failed WalletSyncResults, not as exceptions.
 */
using System.Net.Http;
using System.Net;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Investments.Interfaces;
using RenlaRa.Application.Investments.Records;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Infrastructure.MarketData.Wallet;

internal sealed class CardanoWalletProvider(HttpClient httpClient, ILogger<CardanoWalletProvider> logger) : IWalletBalanceProvider
{
    private readonly HttpClient _httpClient = httpClient;
    private readonly ILogger<CardanoWalletProvider> _logger = logger;

    public BlockchainNetwork Network => BlockchainNetwork.Cardano;

    public bool ValidateAddress(string address) => AddressValidator.IsValid(Network, address);

    /// <summary>
    /// Fetches Cardano balance using the Koios API.
    /// The base URL is pre-configured in the HttpClient injected via DI.
    /// </summary>
    public async Task<WalletSyncResult> GetBalancesAsync(string address, CancellationToken ct = default)
    {
        // A valid address is 'addr1' plus at least 50 more characters, so the address[..10] slices
        // in the log calls are always in range.
        if (!ValidateAddress(address))
        {
            return WalletSyncResult.Failed($"Invalid Cardano address: {address}");
        }

        try
        {
            // Koios address_info endpoint requires a POST request with a JSON body:
            // {"_addresses": ["addr1..."]}
            var body = new
            {
                _addresses = new[] { address }
            };

            var jsonBody = JsonSerializer.Serialize(body);
            using var content = new StringContent(jsonBody, Encoding.UTF8, "application/json");

            // The HttpClient carries the base address, so only the relative path "address_info" is passed.
            using var response = await _httpClient.PostAsync("address_info", content, ct);
            // A status outside 2xx throws here; a 429 goes to its own catch and every other status
            // goes to the general catch.
            response.EnsureSuccessStatusCode();

            var jsonString = await response.Content.ReadAsStringAsync(ct);
            using var doc = JsonDocument.Parse(jsonString);

            var root = doc.RootElement;
            // GetArrayLength throws if the root isn't an array, and the general catch turns that
            // into a failure.
            if (root.GetArrayLength() == 0)
            {
                // Address is valid but empty (never funded / no UTXOs)
                _logger.LogInformation("Cardano: address {Address} has no UTXOs (zero balance)", $"{address[..10]}...");

                return WalletSyncResult.Success(new List<WalletTokenBalance>
                {
                    new WalletTokenBalance("ADA", "Cardano", 0m, 6, null)
                });
            }

            // The request sent only one address, so the first entry holds its data.
            var firstEntry = root[0];
            // Koios sends the balance as a string. GetProperty throws if the field is missing, and
            // GetString gives null for a JSON null, which the check below handles.
            var balanceLovelaceStr = firstEntry.GetProperty("balance").GetString();

            // NumberStyles.Integer with the invariant culture accepts only an optional sign and
            // digits, so a value such as "12.5" or "1,000" fails to parse.
            if (string.IsNullOrEmpty(balanceLovelaceStr) ||
                !decimal.TryParse(balanceLovelaceStr, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var balanceLovelace))
            {
                return WalletSyncResult.Failed("Failed to parse ADA balance from Koios response.");
            }

            // Example: "2500000" lovelace divided by 1,000,000 gives 2.5 ADA, which matches the 6
            // decimals reported.
            var adaBalance = balanceLovelace / 1_000_000m;

            _logger.LogInformation("Cardano: fetched balance for {Address}", $"{address[..10]}...");

            return WalletSyncResult.Success(new List<WalletTokenBalance>
            {
                new WalletTokenBalance("ADA", "Cardano", adaBalance, 6, null)
            });
        }
        catch (OperationCanceledException)
        {
            // This also catches HttpClient timeouts, which raise TaskCanceledException.
            _logger.LogDebug("Cardano balance fetch was cancelled");
            return WalletSyncResult.Failed("Operation was cancelled.");
        }
        catch (HttpRequestException httpEx) when (httpEx.StatusCode == HttpStatusCode.TooManyRequests)
        {
            _logger.LogWarning("Koios API rate limit reached for Cardano balance fetch");
            return WalletSyncResult.Failed("Koios API rate limit reached. Please try again later.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to fetch Cardano balance for {Address}", $"{address[..10]}...");
            return WalletSyncResult.Failed($"Failed to fetch Cardano balance: {ex.Message}");
        }
    }
}
