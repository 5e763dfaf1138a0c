/*
 * Builds an Ethereum wallet's holdings from two authenticated GET requests to the Moralis Web3
 * API. The native balance is fetched first and the ERC-20 token list second, and each raw integer
 * amount is converted into whole-token units before both are merged into one list. The API key is
 * read through a delegate on every sync. A failure of either request fails the whole sync with a
 * failed WalletSyncResult, while a malformed single token entry is only logged and skipped.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Net;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Investments.Interfaces;
using RenlaRa.Application.Investments.Records;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Infrastructure.MarketData.Wallet;

internal sealed class EthereumWalletProvider : IWalletBalanceProvider
{
    /// <summary>
    /// Both requests append the wallet address and the chain=eth query to this base.
    /// </summary>
    private const string BaseUrl = "https://deep-index.moralis.io/api/v2.2";

    private readonly HttpClient _httpClient;
    private readonly ILogger<EthereumWalletProvider> _logger;
    /// <summary>
    /// Invoked once per GetBalancesAsync call, so a key changed in settings is used on the next
    /// sync without rebuilding the provider.
    /// </summary>
    private readonly Func<string> _getApiKey;

    public EthereumWalletProvider(
        HttpClient httpClient,
        ILogger<EthereumWalletProvider> logger,
        Func<string> getApiKey)
    {
        _httpClient = httpClient;
        _logger = logger;
        _getApiKey = getApiKey;
    }

    public BlockchainNetwork Network => BlockchainNetwork.Ethereum;

    public bool ValidateAddress(string address) => AddressValidator.IsValid(BlockchainNetwork.Ethereum, address);

    public async Task<WalletSyncResult> GetBalancesAsync(string address, CancellationToken ct = default)
    {
        if (!ValidateAddress(address))
            return WalletSyncResult.Failed($"Invalid Ethereum address: {address}");

        // A blank or whitespace key returns a failure pointing the user to settings, and no
        // request is sent.
        var apiKey = _getApiKey();
        if (string.IsNullOrWhiteSpace(apiKey))
            return WalletSyncResult.Failed("Moralis API key not configured. Please set it in Settings > Investments.");

        try
        {
            var balances = new List<WalletTokenBalance>();

            // Get native ETH balance
            var nativeBalance = await GetNativeBalanceAsync(address, apiKey, ct);
            // A null result means the "balance" field was missing or unparsable; the ETH row is
            // then omitted but the token fetch still runs.
            if (nativeBalance.HasValue)
            {
                balances.Add(new WalletTokenBalance(
                    Symbol: "ETH",
                    Name: "Ethereum",
                    Balance: nativeBalance.Value,
                    Decimals: 18,
                    ContractAddress: null));
            }

            // Get ERC-20 token balances
            var erc20Balances = await GetErc20BalancesAsync(address, apiKey, ct);
            // The requests run in sequence, so if the token request throws, the native balance
            // already fetched is dropped and the whole call fails.
            balances.AddRange(erc20Balances);

            // Only the first ten characters of the address are logged, followed by "...".
            _logger.LogInformation(
                "Ethereum: fetched {Count} balances for {Address}",
                balances.Count, address[..10] + "...");

            return WalletSyncResult.Success(balances);
        }
        catch (OperationCanceledException)
        {
            // HttpClient timeouts surface as TaskCanceledException, which derives from
            // OperationCanceledException, so a timeout is also reported here as a cancellation.
            _logger.LogDebug("Ethereum balance fetch was cancelled");
            return WalletSyncResult.Failed("Operation was cancelled.");
        }
        catch (HttpRequestException ex) when (ex.StatusCode == System.Net.HttpStatusCode.TooManyRequests)
        {
            // EnsureSuccessStatusCode records the status on the exception, so this filter matches
            // only HTTP 429; any other HTTP failure falls through to the general catch.
            _logger.LogWarning("Moralis API rate limit reached for Ethereum balance fetch");
            return WalletSyncResult.Failed("Moralis API rate limit reached. Please try again later.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to fetch Ethereum balances for {Address}", address[..10] + "...");
            return WalletSyncResult.Failed($"Failed to fetch Ethereum balances: {ex.Message}");
        }
    }

    private async Task<decimal?> GetNativeBalanceAsync(string address, string apiKey, CancellationToken ct)
    {
        var url = $"{BaseUrl}/{address}/balance?chain=eth";

        using var request = new HttpRequestMessage(HttpMethod.Get, url);
        request.Headers.Add("X-API-Key", apiKey);

        using var response = await _httpClient.SendAsync(request, ct);
        // A non-2xx status throws HttpRequestException, which GetBalancesAsync turns into a failed
        // result.
        response.EnsureSuccessStatusCode();

        var json = await response.Content.ReadAsStringAsync(ct);
        using var doc = JsonDocument.Parse(json);

        if (doc.RootElement.TryGetProperty("balance", out var balanceEl))
        {
            var balanceStr = balanceEl.GetString();
            // NumberStyles.Integer accepts only digits with an optional sign and surrounding
            // whitespace. A wei string above decimal's range (about 7.9e28) fails to parse, and
            // the method then returns null.
            if (!string.IsNullOrEmpty(balanceStr) && decimal.TryParse(balanceStr, NumberStyles.Integer, CultureInfo.InvariantCulture, out var balanceWei))
            {
                // There are 10^18 wei per ETH, so "1500000000000000000" becomes 1.5.
                return balanceWei / 1_000_000_000_000_000_000m;
            }
        }

        return null;
    }

    private async Task<List<WalletTokenBalance>> GetErc20BalancesAsync(string address, string apiKey, CancellationToken ct)
    {
        var balances = new List<WalletTokenBalance>();

        var url = $"{BaseUrl}/{address}/erc20?chain=eth";

        using var request = new HttpRequestMessage(HttpMethod.Get, url);
        request.Headers.Add("X-API-Key", apiKey);

        using var response = await _httpClient.SendAsync(request, ct);
        response.EnsureSuccessStatusCode();

        var json = await response.Content.ReadAsStringAsync(ct);
        using var doc = JsonDocument.Parse(json);

        // A non-array root yields an empty token list rather than an error.
        if (doc.RootElement.ValueKind != JsonValueKind.Array)
            return balances;

        foreach (var element in doc.RootElement.EnumerateArray())
        {
            try
            {
                // GetProperty throws when a field is missing, and GetInt32 throws when decimals is
                // not an integer; the catch below confines that to this one entry. A null symbol
                // becomes "UNKNOWN" and a null name falls back to the symbol.
                var symbol = element.GetProperty("symbol").GetString() ?? "UNKNOWN";
                var name = element.GetProperty("name").GetString() ?? symbol;
                var balanceRaw = element.GetProperty("balance").GetString() ?? "0";
                var decimals = element.GetProperty("decimals").GetInt32();
                var contractAddress = element.GetProperty("token_address").GetString();

                // Zero balances, and strings that fail to parse, produce no entry.
                if (decimal.TryParse(balanceRaw, NumberStyles.Integer, CultureInfo.InvariantCulture, out var balanceWei) 
                    && balanceWei > 0)
                {
                    // Convert from the smallest unit to the token unit using its decimals
                    var divisor = (decimal)Math.Pow(10, decimals);
                    // For example, balance "2500000" with decimals 6 gives a divisor of 1,000,000
                    // and a result of 2.5.
                    var humanReadable = balanceWei / divisor;

                    balances.Add(new WalletTokenBalance(
                        Symbol: symbol,
                        Name: name,
                        Balance: humanReadable,
                        Decimals: decimals,
                        ContractAddress: contractAddress));
                }
            }
            catch (Exception ex)
            {
                // The bad entry is skipped and the loop continues with the next token.
                _logger.LogWarning(ex, "Failed to parse ERC-20 token entry");
            }
        }

        return balances;
    }
}
