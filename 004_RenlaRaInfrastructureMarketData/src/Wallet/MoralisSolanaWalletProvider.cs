/*
 * Fetches a Solana wallet's native SOL and SPL token balances from the Moralis Solana gateway,
 * always on mainnet because the network is fixed in the request paths. GetBalancesAsync checks the
 * address and the API key before any request, then calls the native helper and the token helper in
 * sequence and returns one list with SOL first. The helpers throw on HTTP or JSON errors, and
 * GetBalancesAsync maps each exception to a failed WalletSyncResult. Only malformed individual
 * token entries are skipped inside the token helper, so one bad token does not fail the whole
 * sync.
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
/// Wallet balance provider that talks directly to the Moralis Solana API
/// (https://solana-gateway.moralis.io).
///
/// Endpoints:
/// - GET /account/mainnet/{address}/balance — native SOL balance
/// - GET /account/mainnet/{address}/tokens — SPL token balances
/// </summary>
internal sealed class MoralisSolanaWalletProvider : IWalletBalanceProvider
{
    private const string BaseUrl = "https://solana-gateway.moralis.io";
    private readonly HttpClient _httpClient;
    private readonly ILogger<MoralisSolanaWalletProvider> _logger;
    /// <summary>
    /// Invoked on every GetBalancesAsync call, so a key changed in settings is picked up on the
    /// next fetch.
    /// </summary>
    private readonly Func<string> _getApiKey;

    public MoralisSolanaWalletProvider(
        HttpClient httpClient,
        ILogger<MoralisSolanaWalletProvider> logger,
        Func<string> getApiKey)
    {
        _httpClient = httpClient;
        _logger = logger;
        _getApiKey = getApiKey;
    }

    /// <summary>
    /// The network is fixed rather than taken from a config, because this provider serves Solana
    /// only.
    /// </summary>
    public BlockchainNetwork Network => BlockchainNetwork.Solana;

    public bool ValidateAddress(string address)
        => AddressValidator.IsValid(BlockchainNetwork.Solana, address);

    public async Task<WalletSyncResult> GetBalancesAsync(string address, CancellationToken ct = default)
    {
        if (!ValidateAddress(address))
            return WalletSyncResult.Failed($"Invalid Solana address: {address}");

        var apiKey = _getApiKey();
        if (string.IsNullOrWhiteSpace(apiKey))
            return WalletSyncResult.Failed("Moralis API key not configured. Please set it in Settings > Investments.");

        try
        {
            var balances = new List<WalletTokenBalance>();

            // 1. Native SOL balance
            var nativeBalance = await GetNativeBalanceAsync(address, apiKey, ct).ConfigureAwait(false);
            // SOL is recorded with 9 decimals, matching the lamport conversion in
            // GetNativeBalanceAsync. The entry is added even when the balance is 0.
            balances.Add(new WalletTokenBalance("SOL", "Solana", nativeBalance, 9, null));

            // 2. SPL token balances
            var splBalances = await GetSplTokenBalancesAsync(address, apiKey, ct).ConfigureAwait(false);
            balances.AddRange(splBalances);

            _logger.LogInformation(
                "Solana (Moralis): fetched {Count} balances for {Address}",
                balances.Count, address[..10] + "...");

            return WalletSyncResult.Success(balances);
        }
        catch (OperationCanceledException)
        {
            _logger.LogDebug("Solana (Moralis) balance fetch was cancelled");
            return WalletSyncResult.Failed("Operation was cancelled.");
        }
        catch (HttpRequestException ex) when (ex.StatusCode == HttpStatusCode.TooManyRequests)
        {
            _logger.LogWarning("Moralis API rate limit reached for Solana");
            return WalletSyncResult.Failed("Moralis API rate limit reached for Solana. Please try again later.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to fetch Solana balances for {Address}", address[..10] + "...");
            return WalletSyncResult.Failed($"Failed to fetch Solana balances: {ex.Message}");
        }
    }

    private async Task<decimal> GetNativeBalanceAsync(
        string address,
        string apiKey,
        CancellationToken ct)
    {
        // Mainnet is part of the path, so no chain parameter is sent.
        var url = $"{BaseUrl}/account/mainnet/{address}/balance";

        using var request = new HttpRequestMessage(HttpMethod.Get, url);
        request.Headers.Add("X-API-Key", apiKey);

        using var response = await _httpClient.SendAsync(request, ct).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();

        var json = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
        using var doc = JsonDocument.Parse(json);

        // Prefers the "solana" field, which is already in SOL. It is parsed with
        // NumberStyles.Number, so a fractional string such as "1.25" is accepted as is.
        if (doc.RootElement.TryGetProperty("solana", out var solElement))
        {
            var balanceStr = solElement.GetString();
            if (!string.IsNullOrEmpty(balanceStr) &&
                decimal.TryParse(balanceStr, NumberStyles.Number, CultureInfo.InvariantCulture, out var sol))
            {
                return sol;
            }
        }

        // Falls back to raw lamports when "solana" is absent or unparsable. For example,
        // "2500000000" divided by 1,000,000,000 gives 2.5 SOL.
        if (doc.RootElement.TryGetProperty("lamports", out var lamportsElement))
        {
            var lamportsStr = lamportsElement.GetString();
            if (!string.IsNullOrEmpty(lamportsStr) &&
                decimal.TryParse(lamportsStr, NumberStyles.Integer, CultureInfo.InvariantCulture, out var lamports))
            {
                return lamports / 1_000_000_000m;
            }
        }

        // If neither field is usable, the balance is reported as 0 rather than as an error.
        return 0m;
    }

    private async Task<List<WalletTokenBalance>> GetSplTokenBalancesAsync(
        string address,
        string apiKey,
        CancellationToken ct)
    {
        var balances = new List<WalletTokenBalance>();

        var url = $"{BaseUrl}/account/mainnet/{address}/tokens";

        using var request = new HttpRequestMessage(HttpMethod.Get, url);
        request.Headers.Add("X-API-Key", apiKey);

        using var response = await _httpClient.SendAsync(request, ct).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();

        var json = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
        using var doc = JsonDocument.Parse(json);

        // A body that is not a JSON array yields an empty token list rather than an error.
        if (doc.RootElement.ValueKind != JsonValueKind.Array)
            return balances;

        foreach (var tokenElement in doc.RootElement.EnumerateArray())
        {
            try
            {
                // Each field is read with TryGetProperty and a default, so a missing field does
                // not throw. A value of the wrong JSON kind, such as a number where a string is
                // read, still makes GetString throw, and the catch below skips that entry.
                var symbol = tokenElement.TryGetProperty("symbol", out var symEl)
                    ? symEl.GetString() ?? "UNKNOWN"
                    : "UNKNOWN";
                var name = tokenElement.TryGetProperty("name", out var nameEl)
                    ? nameEl.GetString() ?? symbol
                    : symbol;
                var amountStr = tokenElement.TryGetProperty("amount", out var amtEl)
                    ? amtEl.GetString() ?? "0"
                    : "0";
                // The decimals field is read as a string and parsed below; a missing or unparsable
                // value becomes 0.
                var decimalsStr = tokenElement.TryGetProperty("decimals", out var decEl)
                    ? decEl.GetString() ?? "0"
                    : "0";
                var mintAddress = tokenElement.TryGetProperty("mint", out var mintEl)
                    ? mintEl.GetString()
                    : null;

                if (!int.TryParse(decimalsStr, out var tokenDecimals))
                    tokenDecimals = 0;

                // Entries whose amount is zero, negative or unparsable are dropped.
                if (decimal.TryParse(amountStr, NumberStyles.Integer, CultureInfo.InvariantCulture, out var amountRaw)
                    && amountRaw > 0m)
                {
                    // With 0 decimals the raw amount is used unscaled. For example, amount
                    // "1234567" with decimals 6 gives 1.234567.
                    var divisor = tokenDecimals > 0 ? (decimal)Math.Pow(10, tokenDecimals) : 1m;
                    var balance = amountRaw / divisor;

                    balances.Add(new WalletTokenBalance(symbol, name, balance, tokenDecimals, mintAddress));
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to parse SPL token entry on Solana (Moralis)");
            }
        }

        return balances;
    }
}
