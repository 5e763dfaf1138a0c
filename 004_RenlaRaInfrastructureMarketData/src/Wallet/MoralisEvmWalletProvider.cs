/*
 * Fetches the balances of one EVM-style wallet from Moralis, for whichever network the injected
 * chain config names. GetBalancesAsync checks the address, the API key and the chain id in that
 * order, and returns a failed result without any request if one check fails. Otherwise it makes
 * two GET requests in turn, native coin first and ERC-20 tokens second, and merges them into one
 * list with the native entry at the head. Both helpers let HTTP and JSON errors propagate, and
 * GetBalancesAsync turns each such exception into a failed WalletSyncResult instead of throwing.
 */
using System.Globalization;
using System.Net;
using System.Net.Http.Headers;
using System.Text.Json;

using Microsoft.Extensions.Logging;

using RenlaRa.Application.Investments.Interfaces;
using RenlaRa.Application.Investments.Records;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Infrastructure.MarketData.Wallet;

/// <summary>
/// Wallet balance provider that talks directly to the Moralis REST API (deep-index API v2.2).
/// </summary>
internal sealed class MoralisEvmWalletProvider : IWalletBalanceProvider
{
    private const string BaseUrl = "https://deep-index.moralis.io/api/v2.2";
    private readonly HttpClient _httpClient;
    /// <summary>
    /// Supplies the network and the native coin's decimal count used to scale the raw native
    /// balance.
    /// </summary>
    private readonly MoralisChainConfig _config;
    private readonly ILogger<MoralisEvmWalletProvider> _logger;
    /// <summary>
    /// Invoked on every GetBalancesAsync call rather than once in the constructor, so a key changed
    /// in settings is used on the next fetch.
    /// </summary>
    private readonly Func<string> _getApiKey;

    public MoralisEvmWalletProvider(
        HttpClient httpClient,
        MoralisChainConfig config,
        ILogger<MoralisEvmWalletProvider> logger,
        Func<string> getApiKey)
    {
        _httpClient = httpClient;
        _config = config;
        _logger = logger;
        _getApiKey = getApiKey;
    }

    public BlockchainNetwork Network => _config.Network;

    public bool ValidateAddress(string address)
        => AddressValidator.IsValid(Network, address);

    public async Task<WalletSyncResult> GetBalancesAsync(string address, CancellationToken ct = default)
    {
        if (!ValidateAddress(address))
            return WalletSyncResult.Failed($"Invalid {Network.GetDisplayName()} address: {address}");

        var apiKey = _getApiKey();
        if (string.IsNullOrWhiteSpace(apiKey))
            return WalletSyncResult.Failed("Moralis API key not configured. Please set it in Settings > Investments.");

        var chainId = Network.GetMoralisChainId();
        // A null chain id means the network has no Moralis mapping; this is checked before the try
        // block, so no request is sent for it.
        if (chainId is null)
            return WalletSyncResult.Failed($"{Network.GetDisplayName()} is not supported via Moralis.");

        try
        {
            var balances = new List<WalletTokenBalance>();

            // 1. Native balance
            var nativeBalance = await GetNativeBalanceAsync(address, chainId, apiKey, ct).ConfigureAwait(false);
            // The native entry is added even when its balance is 0, unlike token entries, which
            // are dropped at zero.
            balances.Add(new WalletTokenBalance(
                Network.GetNativeSymbol(),
                Network.GetNativeTokenName(),
                nativeBalance,
                _config.NativeDecimals,
                null));

            // 2. ERC-20 tokens
            var erc20Balances = await GetTokenBalancesAsync(address, chainId, apiKey, ct).ConfigureAwait(false);
            balances.AddRange(erc20Balances);

            _logger.LogInformation(
                "{Network}: fetched {Count} balances for {Address}",
                Network.GetDisplayName(), balances.Count, address[..10] + "...");

            return WalletSyncResult.Success(balances);
        }
        catch (OperationCanceledException)
        {
            _logger.LogDebug("{Network} balance fetch was cancelled", Network.GetDisplayName());
            return WalletSyncResult.Failed("Operation was cancelled.");
        }
        catch (HttpRequestException ex) when (ex.StatusCode == HttpStatusCode.TooManyRequests)
        {
            _logger.LogWarning("{Network}: Moralis API rate limit reached", Network.GetDisplayName());
            return WalletSyncResult.Failed(
                $"Moralis API rate limit reached for {Network.GetDisplayName()}. Please try again later.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to fetch {Network} balances for {Address}",
                Network.GetDisplayName(), address[..10] + "...");
            return WalletSyncResult.Failed($"Failed to fetch {Network.GetDisplayName()} balances: {ex.Message}");
        }
    }

    /// <summary>
    /// Fetches native balance via GET /{address}/balance.
    /// </summary>
    private async Task<decimal> GetNativeBalanceAsync(
        string address,
        string chainId,
        string apiKey,
        CancellationToken ct)
    {
        // The chain is passed as a query parameter, so the same endpoint serves every supported
        // EVM network.
        var url = $"{BaseUrl}/{address}/balance?chain={chainId}";

        using var request = new HttpRequestMessage(HttpMethod.Get, url);
        request.Headers.Add("X-API-Key", apiKey);

        using var response = await _httpClient.SendAsync(request, ct).ConfigureAwait(false);
        // A non-success status throws HttpRequestException, which GetBalancesAsync catches and
        // maps.
        response.EnsureSuccessStatusCode();

        var json = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
        using var doc = JsonDocument.Parse(json);

        // A missing, empty or non-integer balance field yields 0 rather than an error.
        if (doc.RootElement.TryGetProperty("balance", out var balanceElement))
        {
            var balanceStr = balanceElement.GetString();
            if (!string.IsNullOrEmpty(balanceStr) &&
                decimal.TryParse(balanceStr, NumberStyles.Integer, CultureInfo.InvariantCulture, out var balanceRaw))
            {
                // The API returns base units as a string. For example, "1500000000000000000" with
                // NativeDecimals 18 is divided by 10^18 to give 1.5.
                var divisor = (decimal)Math.Pow(10, _config.NativeDecimals);
                return balanceRaw / divisor;
            }
        }

        return 0m;
    }

    /// <summary>
    /// Fetches ERC-20 token balances via GET /{address}/erc20.
    /// </summary>
    private async Task<List<WalletTokenBalance>> GetTokenBalancesAsync(
        string address,
        string chainId,
        string apiKey,
        CancellationToken ct)
    {
        var balances = new List<WalletTokenBalance>();

        var url = $"{BaseUrl}/{address}/erc20?chain={chainId}";

        using var request = new HttpRequestMessage(HttpMethod.Get, url);
        request.Headers.Add("X-API-Key", apiKey);

        using var response = await _httpClient.SendAsync(request, ct).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();

        var json = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
        using var doc = JsonDocument.Parse(json);

        // Response is an array of tokens directly (no "result" wrapper)
        if (doc.RootElement.ValueKind != JsonValueKind.Array)
            return balances;

        foreach (var tokenElement in doc.RootElement.EnumerateArray())
        {
            // Each entry has its own try block. A missing property makes GetProperty throw, and
            // non-numeric decimals make GetInt32 throw. The bad entry is logged and skipped, and
            // the remaining tokens are still read.
            try
            {
                var symbol = tokenElement.GetProperty("symbol").GetString() ?? "UNKNOWN";
                var name = tokenElement.GetProperty("name").GetString() ?? symbol;
                var balanceRaw = tokenElement.GetProperty("balance").GetString() ?? "0";
                var tokenDecimals = tokenElement.GetProperty("decimals").GetInt32();
                var contractAddress = tokenElement.GetProperty("token_address").GetString();

                // Entries whose balance is zero, negative or unparsable are dropped. For example,
                // balance "2500000" with decimals 6 gives 2.5.
                if (decimal.TryParse(balanceRaw, NumberStyles.Integer, CultureInfo.InvariantCulture, out var balanceRawVal)
                    && balanceRawVal > 0m)
                {
                    var divisor = (decimal)Math.Pow(10, tokenDecimals);
                    var balance = balanceRawVal / divisor;

                    balances.Add(new WalletTokenBalance(symbol, name, balance, tokenDecimals, contractAddress));
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to parse token entry on {Network}", Network.GetDisplayName());
            }
        }

        return balances;
    }
}
