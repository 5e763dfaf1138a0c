/*
 * Reads the XRP balance of one account from a public XRP Ledger JSON-RPC server, using a single
 * account_info POST against the validated ledger. The reply's result object carries either an
 * error or the account data. An unactivated account counts as a successful empty result, while any
 * other ledger error counts as a failure. No API key is used, and each exception from the request
 * or from parsing becomes a failed WalletSyncResult.
 */
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Net;
using System.Net.Http.Json;

using Microsoft.Extensions.Logging;

using RenlaRa.Application.Investments.Interfaces;
using RenlaRa.Application.Investments.Records;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Infrastructure.MarketData.Wallet;

/// <summary>
/// Wallet balance provider for Ripple (XRP) using the XRP Ledger JSON-RPC API.
/// Uses the free public XRPL cluster: https://s1.ripple.com:51234/
/// </summary>
internal sealed class RippleWalletProvider : IWalletBalanceProvider
{
    private const string RpcUrl = "https://s1.ripple.com:51234/";
    private readonly HttpClient _httpClient;
    private readonly ILogger<RippleWalletProvider> _logger;

    public RippleWalletProvider(
        HttpClient httpClient,
        ILogger<RippleWalletProvider> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    public BlockchainNetwork Network => BlockchainNetwork.Ripple;

    public bool ValidateAddress(string address)
        => AddressValidator.IsValid(BlockchainNetwork.Ripple, address);

    public async Task<WalletSyncResult> GetBalancesAsync(string address, CancellationToken ct = default)
    {
        if (!ValidateAddress(address))
            return WalletSyncResult.Failed($"Invalid XRP address: {address}");

        try
        {
            // The @ prefix lets the C# keyword be used as a member name, and it serializes as
            // "params". The body becomes
            // {"method":"account_info","params":[{"account":…,"ledger_index":"validated"}]}.
            var request = new
            {
                method = "account_info",
                @params = new object[]
                {
                    new
                    {
                        account = address,
                        ledger_index = "validated"
                    }
                }
            };

            var json = System.Text.Json.JsonSerializer.Serialize(request);
            using var content = new StringContent(json, Encoding.UTF8, "application/json");
            using var response = await _httpClient.PostAsync(RpcUrl, content, ct).ConfigureAwait(false);
            // A non-success HTTP status throws here and is handled by the catch blocks below.
            response.EnsureSuccessStatusCode();

            var responseJson = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
            using var doc = JsonDocument.Parse(responseJson);

            // A reply without a result property makes GetProperty throw, which lands in the
            // general catch.
            var result = doc.RootElement.GetProperty("result");

            // Handle error responses (e.g. account not found)
            if (result.TryGetProperty("error", out var errorElement))
            {
                var errorMessage = errorElement.GetString();
                // The code actNotFound means the address has never been funded. It is reported as
                // a successful sync with no balances rather than as an error.
                if (errorMessage == "actNotFound")
                {
                    _logger.LogInformation(
                        "XRP account {Address} not found (not activated)",
                        address[..10] + "...");
                    return WalletSyncResult.Success(Array.Empty<WalletTokenBalance>());
                }

                // Any other ledger error is returned as a failure carrying the raw error code.
                return WalletSyncResult.Failed($"XRPL error: {errorMessage}");
            }

            // Parse balance (drops = 1 XRP = 1,000,000 drops)
            var accountData = result.GetProperty("account_data");
            var balanceStr = accountData.GetProperty("Balance").GetString();

            // Balance is an integer string of drops. A missing or non-integer value fails the sync
            // instead of silently reporting 0.
            if (string.IsNullOrEmpty(balanceStr) || !decimal.TryParse(balanceStr, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var drops))
            {
                return WalletSyncResult.Failed("Failed to parse XRP balance from XRPL response.");
            }

            // For example, "25000000" drops divided by 1,000,000 gives 25 XRP. The 6 decimals
            // given in the entry below match this scale.
            var balance = drops / 1_000_000m; // Convert drops to XRP

            _logger.LogInformation("Ripple: fetched balance for {Address}", address[..10] + "...");

            var balances = new List<WalletTokenBalance>
            {
                new WalletTokenBalance("XRP", "XRP", balance, 6, null)
            };

            return WalletSyncResult.Success(balances);
        }
        catch (OperationCanceledException)
        {
            _logger.LogDebug("XRP balance fetch was cancelled");
            return WalletSyncResult.Failed("Operation was cancelled.");
        }
        catch (HttpRequestException ex) when (ex.StatusCode == HttpStatusCode.TooManyRequests)
        {
            _logger.LogWarning("XRPL rate limit reached for XRP balance fetch");
            return WalletSyncResult.Failed("XRPL rate limit reached. Please try again later.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to fetch XRP balance for {Address}", address[..10] + "...");
            return WalletSyncResult.Failed($"Failed to fetch XRP balance: {ex.Message}");
        }
    }
}
