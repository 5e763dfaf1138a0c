/*
 * Reads only the native coin balance of an address on whichever EVM chain an EvmChainConfig names,
 * using one JSON-RPC eth_getBalance POST. The request goes to an empty relative URI, so the
 * injected HttpClient's base address determines which node answers. HexToDecimal converts the hex
 * "result" into whole coins using the configured native decimals, and GetBalancesAsync returns it
 * as a one-item list. RPC errors, HTTP failures and cancellations all become failed results
 * instead of exceptions.
 */
using System.Globalization;
using System.Net;
using System.Numerics;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Investments.Interfaces;
using RenlaRa.Application.Investments.Records;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Infrastructure.MarketData.Wallet;

/// <summary>
/// Configuration for an EVM-compatible chain provider.
/// </summary>
internal sealed record EvmChainConfig(
    BlockchainNetwork Network,
    int NativeDecimals = 18);

/// <summary>
/// Provider for EVM-compatible chains.
/// Sends a JSON-RPC eth_getBalance request to the configured RPC endpoint.
/// </summary>
internal sealed class EvmWalletProvider : IWalletBalanceProvider
{
    private readonly HttpClient _httpClient;
    /// <summary>
    /// Supplies the network used for address validation, display names and symbols, and the
    /// exponent of the divisor.
    /// </summary>
    private readonly EvmChainConfig _config;
    /// <summary>
    /// This logger is non-generic, so whoever constructs the provider chooses its category.
    /// </summary>
    private readonly ILogger _logger;

    public EvmWalletProvider(HttpClient httpClient, EvmChainConfig config, ILogger logger)
    {
        _httpClient = httpClient;
        _config = config;
        _logger = logger;
    }

    public BlockchainNetwork Network => _config.Network;

    public bool ValidateAddress(string address) => AddressValidator.IsValid(Network, address);

    public async Task<WalletSyncResult> GetBalancesAsync(string address, CancellationToken ct = default)
    {
        if (!ValidateAddress(address))
            return WalletSyncResult.Failed($"Invalid {_config.Network.GetDisplayName()} address: {address}");

        try
        {
            // The "latest" tag asks for the balance at the newest block. The id is fixed at 1
            // because each call sends a single request. The @ prefix lets the keyword params
            // serialize as "params".
            var request = new
            {
                jsonrpc = "2.0",
                method = "eth_getBalance",
                @params = new object[] { address, "latest" },
                id = 1
            };

            // The default serializer settings keep the anonymous type's property names as written,
            // which gives the lowercase keys JSON-RPC expects.
            var json = JsonSerializer.Serialize(request);
            using var content = new StringContent(json, Encoding.UTF8, "application/json");

            using var response = await _httpClient.PostAsync(string.Empty, content, ct);
            response.EnsureSuccessStatusCode();

            var responseJson = await response.Content.ReadAsStringAsync(ct);
            using var doc = JsonDocument.Parse(responseJson);

            // Check for RPC error
            if (doc.RootElement.TryGetProperty("error", out var errorEl))
            {
                // A JSON-RPC error can arrive with HTTP 200, so it is checked before "result"; a
                // missing or null message falls back to a generic text.
                var errorMessage = errorEl.TryGetProperty("message", out var msgEl)
                    ? msgEl.GetString() ?? "Unknown RPC error"
                    : "Unknown RPC error";
                _logger.LogWarning("{Network}: RPC error for {Address}: {Error}",
                    _config.Network.GetDisplayName(), address[..10] + "...", errorMessage);
                return WalletSyncResult.Failed($"RPC error: {errorMessage}");
            }

            // Hex-encoded wei balance
            var balanceHex = doc.RootElement.TryGetProperty("result", out var resultEl)
                ? resultEl.GetString()
                : null;

            // A missing "result" passes null, which HexToDecimal turns into 0, so such a response
            // reports a zero balance rather than a failure.
            var balance = HexToDecimal(balanceHex, _config.NativeDecimals);

            var balances = new List<WalletTokenBalance>
            {
                new(
                    Symbol: _config.Network.GetNativeSymbol(),
                    Name: _config.Network.GetNativeTokenName(),
                    Balance: balance,
                    Decimals: _config.NativeDecimals,
                    ContractAddress: null)
            };

            _logger.LogInformation("{Network}: fetched balance for {Address}: {Balance} {Symbol}",
                _config.Network.GetDisplayName(), address[..10] + "...", balance, _config.Network.GetNativeSymbol());

            return WalletSyncResult.Success(balances);
        }
        catch (OperationCanceledException)
        {
            _logger.LogDebug("{Network} balance fetch was cancelled", _config.Network.GetDisplayName());
            return WalletSyncResult.Failed("Operation was cancelled.");
        }
        catch (HttpRequestException ex) when (ex.StatusCode == System.Net.HttpStatusCode.TooManyRequests)
        {
            _logger.LogWarning("{Network} RPC rate limit reached", _config.Network.GetDisplayName());
            return WalletSyncResult.Failed($"{_config.Network.GetDisplayName()} RPC rate limit reached. Please try again later.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to fetch {Network} balances for {Address}",
                _config.Network.GetDisplayName(), address[..10] + "...");
            return WalletSyncResult.Failed($"Failed to fetch {_config.Network.GetDisplayName()} balances: {ex.Message}");
        }
    }

    /// <summary>
    /// Converts a hex-encoded wei value to a human-readable decimal amount.
    /// </summary>
    private static decimal HexToDecimal(string? hex, int decimals)
    {
        // Null, blank, "0x0" and "0x" return 0 directly; unparsable hex also returns 0. A "0" is
        // prepended before parsing because BigInteger treats a leading hex digit of 8 to F as
        // negative two's complement, so "ff" alone would read as -1.
        if (string.IsNullOrWhiteSpace(hex) || hex == "0x0" || hex == "0x")
            return 0m;

        // Strip optional "0x" prefix
        var cleanHex = hex.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
            ? hex[2..]
            : hex;

        // Use BigInteger for arbitrary-precision hex parsing
        if (!BigInteger.TryParse("0" + cleanHex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var weiBalance))
            return 0m;

        // The division is done in BigInteger so the whole part is exact. For example,
        // 0xde0b6b3a7640000 with 18 decimals gives whole 1 and remainder 0, which returns 1.
        var divisor = BigInteger.Pow(10, decimals);
        var whole = weiBalance / divisor;
        var remainder = weiBalance % divisor;

        // This cast throws OverflowException when the whole part exceeds decimal's range, and
        // GetBalancesAsync's general catch reports that as a failed result.
        var wholeDecimal = (decimal)whole;
        // The remainder is always smaller than the divisor, so this adds a fraction in the range
        // [0, 1).
        var remainderDecimal = (decimal)remainder / (decimal)divisor;

        return wholeDecimal + remainderDecimal;
    }
}
